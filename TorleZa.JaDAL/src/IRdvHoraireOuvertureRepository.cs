/*
 * Typed repository for RdvHoraireOuverture, declaring no members beyond
 * IGenericDataRepository<RdvHoraireOuverture>.
 */
using TorleZa.JaModel;

namespace TorleZa.JaDAL
{
    public interface IRdvHoraireOuvertureRepository : IGenericDataRepository<RdvHoraireOuverture>
    {
    }
}
