/*
 * Repository for User entities that adds nothing to GenericDataRepository.
 */
using TorleZa.JaModel;


namespace TorleZa.JaDAL
{
    public class UserRepository : GenericDataRepository<User>, IUserRepository
    {
    }
}
