/*
 * Builds the caller's Session from the current claims principal, resolves the cabinet the token
 * names and registers that cabinet's time zone. Derived data-provider services call
 * InitCabFromToken before working and then read _session. The lookup runs once per instance: later
 * calls see a non-null _session and return at once.
 */
using TorleZa.JaDAL;
using TorleZa.JaModel;
using System.Linq;
using JaUtils;
using System.Security.Claims;
using System;

namespace JaSyncProviderServices
{
    public class CabinetBase
    {
        protected Session _session;

        protected void InitCabFromToken()
        {
            if (_session == null)
            {
                _session = new Session(ClaimsPrincipal.Current);

                // The query runs only when the token carried a non-empty cabinet GUID and the
                // session has not already resolved a cabinet. Otherwise CabinetPrat stays null,
                // and the derived services then skip their work.
                if (_session.CabinetPrat == null && _session.CabinetGuid != System.Guid.Empty)
                {
                    using (TorleZaContext ctx = new TorleZaContext())
                    {
                        IQueryable<Cabinet> _cabinetpratQ 
                            =
                            ctx.Cabinets.Where(c => c.CabinetGuid == _session.CabinetGuid);
                            _session.CabinetPrat = _cabinetpratQ.FirstOrDefault();
                        // CabinetManager.Sync runs even when no cabinet matched the GUID.
                        // The procedure creates the cabinet on first login, and returns the user that
                        // the Delete methods stamp.
                        var cabinetManager = new CabinetManager(_session);
                        if (cabinetManager.Sync())
                        {
                            _session.User = cabinetManager.User;
                            if (_session.CabinetPrat == null)
                                _session.CabinetPrat = cabinetManager.Cabinet;
                        }

                        // When no cabinet was found, or it has no TimeZoneId, the server's local
                        // Windows zone is converted to an IANA id and registered instead.
                        if (_session.CabinetPrat != null && _session.CabinetPrat.TimeZoneId != null)
                        {
                            JaTimeZone.RegisterCabinetTimeZone(_session.CabinetPrat.TimeZoneId);
                        }
                        else
                        {
                            JaTimeZone.RegisterCabinetTimeZone(JaUtils.TimeZoneHelper.WindowsToIana(TimeZoneInfo.Local.Id));
                        }
                    }
                }
            }
        }

        public bool IsAuthentified()
        {
            // Here, authenticated only means that the current principal carries a "guid_cab"
            // claim; the claim's value is never checked.
            if (ClaimsPrincipal.Current.Claims.FirstOrDefault(c => c.Type == "guid_cab") != null)
            {
                return true;
            }

            return false;
        }
    }
}
