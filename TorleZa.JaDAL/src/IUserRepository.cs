/*
 * Typed repository for User, declaring no members beyond IGenericDataRepository<User>.
 */
using TorleZa.JaModel;

namespace TorleZa.JaDAL
{
    public interface IUserRepository : IGenericDataRepository<User>
    {
    }
}
