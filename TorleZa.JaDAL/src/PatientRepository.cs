/*
 * Declares the Patient repository, adding no members beyond GenericDataRepository<Patient>.
 */
using TorleZa.JaModel;

namespace TorleZa.JaDAL
{
    public class PatientRepository : GenericDataRepository<Patient>, IPatientRepository
    {
    }
}
