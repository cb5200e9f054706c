/*
 * Typed repository for Patient, declaring no members beyond IGenericDataRepository<Patient>.
 */
using TorleZa.JaModel;

namespace TorleZa.JaDAL
{
    public interface IPatientRepository : IGenericDataRepository<Patient>
    {
    }
}
