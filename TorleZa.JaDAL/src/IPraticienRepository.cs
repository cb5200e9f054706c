/*
 * Typed repository for Praticien, declaring no members beyond IGenericDataRepository<Praticien>.
 */
using TorleZa.JaModel;

namespace TorleZa.JaDAL
{
    public interface IPraticienRepository : IGenericDataRepository<Praticien>
    {
    }
}
