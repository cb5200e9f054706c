/*
 * Declares the RdvHoraireOuverture repository, adding no members beyond
 * GenericDataRepository<RdvHoraireOuverture>.
 */
using TorleZa.JaModel;
using OnlineFramework.Repository;

namespace TorleZa.JaDAL
{
    public class RdvHoraireOuvertureRepository : GenericDataRepository<RdvHoraireOuverture>, IRdvHoraireOuvertureRepository
    {
    }
}
