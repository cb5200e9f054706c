/*
 * Declares the Cabinet repository, adding no members beyond GenericDataRepository<Cabinet>.
 */
using TorleZa.JaModel;
using OnlineFramework.Repository;

namespace TorleZa.JaDAL
{
    public class CabinetRepository : GenericDataRepository<Cabinet>, ICabinetRepository
    {
    }
}
