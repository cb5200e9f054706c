/*
 * Read-only lookup of application roles, by name or as a full list.
 */
using System.Collections.Generic;

using TorleZa.JaModel;

namespace TorleZa.JaDAL
{
    public interface IAppRoleRepository
    {
        AppRole GetRoleByName(string roleName);
        IList<AppRole> GetAllRoles();
    }
}
