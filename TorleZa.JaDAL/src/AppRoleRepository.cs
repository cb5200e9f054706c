/*
 * Reads application roles, opening a new TorleZaContext for each call. If a query throws, the
 * exception goes to JaDALManager.ProcessException and the method returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TorleZa.JaModel;

namespace TorleZa.JaDAL
{
    public class AppRoleRepository : IAppRoleRepository
    {
        public AppRole GetRoleByName(string roleName)
        {
            try
            {
                using (TorleZaContext ctx = new TorleZaContext())
                {                   

                    // FirstOrDefault gives null when no role name matches; if several roles share
                    // a name, the first row returned is used.
                    return ctx.Roles.Where(r => r.RoleName == roleName).FirstOrDefault();
                }
            }
            catch (Exception e)
            {
                JaDALManager.ProcessException(e);
                return null;
            }
        }

        public IList<AppRole> GetAllRoles()
        {
            try
            {
                using (TorleZaContext ctx = new TorleZaContext())
                {                   

                    return ctx.Roles.Select(r => r).ToList();
                }
            }
            catch (Exception e)
            {
                JaDALManager.ProcessException(e);
                return null;
            }
        }
    }
}
