/*
 * Builds a user context from claims and exposes it through the ISession getters. The
 * ClaimsPrincipal constructor resets the fields, then fills each one from a claim with a fixed
 * type name. It falls back to a default when a claim is missing or cannot be parsed. The Guid
 * constructor skips claims: it sets the cabinet, and sets the user only when the cabinet is not
 * empty. Both constructors write the static Principal, so all Session instances share the last
 * principal seen.
 */
using System;
using System.Linq;
using System.Security.Claims;

namespace TorleZa.JaModel
{
    public class Session : ISession
    {
        /// <summary>
        /// Static, so it is shared by every instance and every thread. The last constructor call
        /// wins, and the Guid constructor sets it to null.
        /// </summary>
        public static ClaimsPrincipal Principal { get; set; }

        /// <summary>
        /// From claims this is never null and is Guid.Empty when the claim is missing; it is null
        /// only when the Guid constructor gets an empty cabinet.
        /// </summary>
        public Guid? UserGuid { get; private set; }
        public Guid CabinetGuid { get; private set; }
        public string UserFriendlyName { get; private set; }
        public string UserRole { get; private set; }
        public string Timezone { get; private set; }
        /// <summary>
        /// From claims, this is the parsed count, or -1 when the claim is missing or cannot be
        /// parsed. The Guid constructor leaves it at 0.
        /// </summary>
        public short NbPraticiens { get; private set; }
        /// <summary>
        /// The Guid constructor leaves it at 0. From claims it can also be -1 or -2, as set by
        /// GetPraticienPositionFromClaims.
        /// </summary>
        public short PraticienPosition { get; private set; }
        /// <summary>
        /// Raw exp claim text, or null when the claim is absent; it is not parsed to a date.
        /// </summary>
        public string ExpiresAt { get; private set; }
        /// <summary>
        /// Neither constructor sets this.
        /// </summary>
        public virtual Cabinet CabinetPrat { get; set; }
        public virtual User User { get; set; }

        public Guid GetCabinetGUID()
        {
            return this.CabinetGuid;
        }
        public Guid? GetUserGUID()
        {
            return this.UserGuid;
        }
        public string GetUserFriendlyName()
        {
            return this.UserFriendlyName;
        }
        public string GetUserRole()
        {
            return this.UserRole;
        }
        public string GetTimezone()
        {
            return this.Timezone;
        }
        public short GetNbPraticiens()
        {
            return this.NbPraticiens;
        }
        public short GetPraticienPosition()
        {
            return this.PraticienPosition;
        }
        public string GetExpiresAt()
        {
            return this.ExpiresAt;
        }

        /// <summary>
        /// Resets the fields, then reads each claim from the given principal. The shared Principal
        /// is also assigned.
        /// </summary>
        private void CreateFromPrincipal(ClaimsPrincipal claimsPrincipal)
        {
            // Shared copy of the last principal used to build a session.
            Principal = claimsPrincipal;
            this.CabinetGuid = Guid.Empty;
            this.UserGuid = Guid.Empty;
            this.UserGuid = null;
            this.UserRole = null;
            this.Timezone = null;
            this.NbPraticiens = 0;
            this.PraticienPosition = -1;
            this.ExpiresAt = "";

            // Each read scans the claims on its own and takes the first claim of its type, so any
            // later duplicates are ignored.
            this.CabinetGuid = GetCabinetGuidFromClaim(claimsPrincipal);
            this.UserGuid = GetUserGuidFromClaim(claimsPrincipal);
            this.UserFriendlyName = GetUserFriendlyNameFromClaim(claimsPrincipal);
            this.UserRole = GetUserRoleFromClaim(claimsPrincipal);
            this.Timezone = GetTimeZoneFromClaim(claimsPrincipal);
            this.NbPraticiens = GetNbOfPraticiensFromClaims(claimsPrincipal);
            this.PraticienPosition = GetPraticienPositionFromClaims(claimsPrincipal);
            this.ExpiresAt = GetExpiresAtFromClaims(claimsPrincipal);
        }
        /// <summary>
        /// Throws NullReferenceException when claimsPrincipal is null, because the first claim read
        /// dereferences it.
        /// </summary>
        public Session(ClaimsPrincipal claimsPrincipal)
        {
            CreateFromPrincipal(claimsPrincipal);
        }
        /// <summary>
        /// Every field not assigned here keeps its type default: null strings, and 0 for
        /// NbPraticiens and PraticienPosition rather than the -1 used for missing claims.
        /// </summary>
        public Session(Guid guidCab, Guid? guidUser)
        {
            Principal = null;
            this.CabinetGuid = guidCab;
            // Example: a guidCab of Guid.Empty with any guidUser gives a UserGuid of null.
            if (this.CabinetGuid != Guid.Empty)
                this.UserGuid = guidUser;
            else
                this.UserGuid = null;
        }

        /// <summary>
        /// Returns Guid.Empty both when guid_cab is absent and when its text is not a GUID, so the
        /// two cases cannot be told apart.
        /// </summary>
        private Guid GetCabinetGuidFromClaim(ClaimsPrincipal claimsPrincipal)
        {
            var claim = claimsPrincipal.Claims.FirstOrDefault(c => c.Type == "guid_cab");
            if(claim != null)
            {
                Guid guid;
                if(Guid.TryParse(claim.Value, out guid))
                    return guid;

            }
            return Guid.Empty;
        }

        /// <summary>
        /// Same parsing as the cabinet claim, keyed on guid_user.
        /// </summary>
        private Guid GetUserGuidFromClaim(ClaimsPrincipal claimsPrincipal)
        {
            var claim = claimsPrincipal.Claims.FirstOrDefault(c => c.Type == "guid_user");
            if (claim != null)
            {
                Guid guid;
                if (Guid.TryParse(claim.Value, out guid))
                    return guid;

            }
            return Guid.Empty;

        }

        /// <summary>
        /// Falls back to "anonyme", and appends family_name only when nickname exists. Example:
        /// nickname "A" with family_name "B" gives "A B"; family_name alone gives "anonyme".
        /// </summary>
        private string GetUserFriendlyNameFromClaim(ClaimsPrincipal claimsPrincipal)
        {
            string name = "anonyme";
            var claimFirstName = claimsPrincipal.Claims.FirstOrDefault(c => c.Type == "nickname");
            if (claimFirstName != null)
            {
                name = claimFirstName.Value;
                var claimLastName = claimsPrincipal.Claims.FirstOrDefault(c => c.Type == "family_name");
                if (claimLastName != null)
                    name += " " + claimLastName.Value;
            }
            return name;
        }

        /// <summary>
        /// Uses only the first role claim; any further role claims are ignored.
        /// </summary>
        private string GetUserRoleFromClaim(ClaimsPrincipal claimsPrincipal)
        {
            var claim = claimsPrincipal.Claims.FirstOrDefault(c => c.Type == "role");
            if (claim != null)
            {
                return claim.Value;
            }
            return null;
        }

        /// <summary>
        /// Returns the timezone_cab text as is, without checking that it is a valid time-zone id.
        /// </summary>
        private string GetTimeZoneFromClaim(ClaimsPrincipal claimsPrincipal)
        {
            var claim = claimsPrincipal.Claims.FirstOrDefault(c => c.Type == "timezone_cab");
            if (claim != null)
            {
                return claim.Value;
            }
            return null;
        }

        /// <summary>
        /// Reads the same role claim and needs an exact, case-sensitive "Praticien". For that role,
        /// position_prat "3" gives 3, "x" gives -1, and a missing claim gives -2. Any other or
        /// absent role gives -1.
        /// </summary>
        private short GetPraticienPositionFromClaims(ClaimsPrincipal claimsPrincipal)
        {
            var claim = claimsPrincipal.Claims.FirstOrDefault(c => c.Type == "role");
            if (claim != null)
            {
                if (claim.Value == "Praticien")
                {
                    var claimPosition = claimsPrincipal.Claims.FirstOrDefault(c => c.Type == "position_prat");
                    if (claimPosition != null)
                    {
                        short position;
                        // short.TryParse rejects text outside -32768 to 32767, and such text falls
                        // through to -1.
                        if (short.TryParse(claimPosition.Value, out position))
                            return position;
                    }
                    else
                    {
                        // pas de placement de prat alors qu'il dervrait 
                        return -2;
                    }
                }

            }
            return -1;
        }

        /// <summary>
        /// Parses nbprat_cab as a short. Missing, non-numeric or out-of-range text gives -1; for
        /// example, "40000" gives -1.
        /// </summary>
        private short GetNbOfPraticiensFromClaims(ClaimsPrincipal claimsPrincipal)
        {
            var claim = claimsPrincipal.Claims.FirstOrDefault(c => c.Type == "nbprat_cab");
            if (claim != null)
            {
                short nb;
                if (short.TryParse(claim.Value, out nb))
                    return nb;
            }
            return -1;
        }

        private string GetExpiresAtFromClaims(ClaimsPrincipal claimsPrincipal)
        {
            var claim = claimsPrincipal.Claims.FirstOrDefault(c => c.Type == "exp");
            if (claim != null)
            {
                return claim.Value;
            }
            return null;
        }
    }

    /// <summary>
    /// Read-only view of a session. It exposes no setters, so its values come only from
    /// construction.
    /// </summary>
    public interface ISession
    {
        Guid GetCabinetGUID();
        Guid? GetUserGUID();
        string GetUserFriendlyName();
        string GetUserRole();
        short GetNbPraticiens();
        short GetPraticienPosition();
        string GetTimezone();
        string GetExpiresAt();
    }

}
