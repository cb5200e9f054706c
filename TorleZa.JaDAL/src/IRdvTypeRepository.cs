/*
 * Typed repository for RdvType, declaring no members beyond IGenericDataRepository<RdvType>.
 */
using TorleZa.JaModel;

namespace TorleZa.JaDAL
{
    public interface IRdvTypeRepository : IGenericDataRepository<RdvType>
    {
    }
}
