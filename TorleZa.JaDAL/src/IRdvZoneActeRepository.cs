/*
 * Typed repository for RdvZoneActe, declaring no members beyond
 * IGenericDataRepository<RdvZoneActe>.
 */
using TorleZa.JaModel;

namespace TorleZa.JaDAL
{
    public interface IRdvZoneActeRepository : IGenericDataRepository<RdvZoneActe>
    {
    }
}
