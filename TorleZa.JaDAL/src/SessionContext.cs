/*
 * Session whose cabinet and user are resolved once, in the constructor, from either a claims
 * principal or a pair of Guids. With no UserGuid, or when CabinetManager.Sync returns false, both
 * stay null; otherwise both come from the manager.
 */
using TorleZa.JaModel;

using System;
using System.Security.Claims;

namespace TorleZa.JaDAL
{
    public class SessionContext : Session
    {
        private Cabinet _cabinet;
        private User _user;

        public override Cabinet CabinetPrat
        {
            get
            {
                return _cabinet;
            }
        }

        public override User User
        {
            get
            {
                return _user;
            }
           
        } 

        public SessionContext(ClaimsPrincipal principal) : base(principal)
        {
            SetCabinetAndUser();
        }

        public SessionContext(Guid guidCab,Guid guidUser) : base(guidCab,guidUser) {
            SetCabinetAndUser();
        }

        private void SetCabinetAndUser() {
            if (!UserGuid.HasValue)
            {
                _cabinet = null;
                _user = null;
                return;
            }
            // The base constructor has already run at this point, so the manager receives a
            // session with its Guids set.
            CabinetManager cm = new CabinetManager(this);
            if (cm.Sync())
            {
                _cabinet = cm.Cabinet;
                _user = cm.User;
            }
            else
            {
                _cabinet = null;
                _user = null;
            }
        }
    }
}
