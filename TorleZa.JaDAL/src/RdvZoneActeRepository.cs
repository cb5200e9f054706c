/*
 * Declares the RdvZoneActe repository, adding no members beyond
 * GenericDataRepository<RdvZoneActe>.
 */
using TorleZa.JaModel;

namespace TorleZa.JaDAL
{
    public class RdvZoneActeRepository : GenericDataRepository<RdvZoneActe>, IRdvZoneActeRepository    
    {
    }
}
