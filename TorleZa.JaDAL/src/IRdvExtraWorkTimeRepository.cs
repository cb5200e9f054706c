/*
 * Typed repository for RdvExtraWorkTime, declaring no members beyond
 * IGenericDataRepository<RdvExtraWorkTime>.
 */
using TorleZa.JaModel;

namespace TorleZa.JaDAL
{
    public interface IRdvExtraWorkTimeRepository : IGenericDataRepository<RdvExtraWorkTime>
    {
    }
}
