/*
 * Typed repository for RdvEvenementRecurrence, declaring no members beyond
 * IGenericDataRepository<RdvEvenementRecurrence>.
 */
using TorleZa.JaModel;

namespace TorleZa.JaDAL
{
    public interface IRdvEvenementRecurrenceRepository : IGenericDataRepository<RdvEvenementRecurrence>
    {
    }
}
