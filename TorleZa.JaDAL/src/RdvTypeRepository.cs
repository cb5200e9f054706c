/*
 * Declares the RdvType repository, adding no members beyond GenericDataRepository<RdvType>.
 */
using TorleZa.JaModel;

namespace TorleZa.JaDAL
{
    public class RdvTypeRepository : GenericDataRepository<RdvType>, IRdvTypeRepository
    {
    }
}
