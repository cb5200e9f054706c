/*
 * Typed repository for Cabinet, declaring no members beyond IGenericDataRepository<Cabinet>.
 */
using TorleZa.JaModel;

namespace TorleZa.JaDAL
{
    public interface ICabinetRepository : IGenericDataRepository<Cabinet>
    {
    }
}
