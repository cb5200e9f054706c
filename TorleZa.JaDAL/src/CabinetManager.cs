/*
 * Loads the cabinet and user for the current session. It reads identity values from the session
 * and passes them to the database context's ManageCabinetEntries call, which returns the resulting
 * Cabinet and User along with flags that say what was created or updated. The constructor only
 * stores the session, so Sync must run before the Cabinet and User properties hold anything, and
 * they are assigned only when that call returns a non-null result. When the result reports a
 * change, SaveLogs writes a multi-line summary of the inputs and of each creation or update. Every
 * failure path logs an error and returns false instead of throwing.
 */
using System;
using System.Linq;
using Online.Framework;
using System.Text;
using TorleZa.JaModel.Procedures;
using System.Data.Entity;
using TorleZa.JaModel;

namespace TorleZa.JaDAL
{
    public class CabinetManager
    {
        #region -------- DATA MEMBERS

        /// <summary>
        /// Source of every value read in Sync; it is set once by the constructor and never
        /// replaced.
        /// </summary>
        TorleZa.JaModel.ISession currentSession;

        #endregion

        #region -------- PROPERTIES

        /// <summary>
        /// Cabinet du praticien connecté désigné par la claim cabinetId
        /// </summary>
        public TorleZa.JaModel.Cabinet Cabinet { get; private set; }

        /// <summary>
        /// Utilisateur connecté (voir populate session dans IdentityConfig) désigné par la claim userId
        /// </summary>
        public TorleZa.JaModel.User User { get; private set; }

        #endregion

        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="session"></param>
        public CabinetManager(TorleZa.JaModel.ISession session)
        {
            currentSession = session;
        }

        /// <summary>
        /// Synchronise l'utilisateur connecté avec cabinet, dont les informations sont contenues dans claims
        /// </summary>
        /// <returns></returns>
        public bool Sync()
        {
            // The outer catch covers failures while creating the context or reading the session
            // values, and any of them ends in a logged error and false.
            try
            {
                using (TorleZaContext ctxt = new TorleZaContext())
                {
                    // The cabinet GUID is read but not checked; only the timezone and the user
                    // GUID decide whether the context call is made.
                    var guid = currentSession.GetCabinetGUID();
                    var tz = currentSession.GetTimezone();

                    // If the timezone or the user GUID is null, the call is skipped and control
                    // falls through to the error log after this block.
                    if (tz != null)
                    {
                        var userGuid = currentSession.GetUserGUID();

                        if (userGuid != null)
                        {
                            // Bundles every session value into one parameter object so the context
                            // call gets the cabinet, timezone and user details together; UserGuid
                            // can use .Value because the null case was excluded just above.
                            ManageCabinetEntriesParam input = new ManageCabinetEntriesParam()
                            {
                                CabinetGuid = guid,
                                TimeZone = tz,
                                NbPraticien = (int)currentSession.GetNbPraticiens(),
                                UserGuid = userGuid.Value,
                                UserRoleName = currentSession.GetUserRole(),
                                UserPraticienIndex = (int)currentSession.GetPraticienPosition(),
                                UserFriendlyName = currentSession.GetUserFriendlyName()
                            }; 
                            // The expiry is read only so it can be written into the change log; it
                            // is not passed to the context call.
                            string expiresAt = currentSession.GetExpiresAt();

                            try
                            {
                                // The inner try keeps exceptions from this call apart from the
                                // outer handler, so they are logged with the cabinet and user
                                // GUIDs.
                                ManageCabinetEntries entries = ctxt.ManageCabinetEntries(input);
                                if(entries != null)
                                {
                                    // These assignments must come before SaveLogs, which reads
                                    // Cabinet.CabinetId and User.UserId from the properties rather
                                    // than from entries.
                                    Cabinet = entries.Cabinet;
                                    User = entries.User;

                                    //enregistrement des log
                                    if (entries.HasChanged)
                                    {
                                        SaveLogs(input, entries, expiresAt);
                                    }
                                    
                                    // True is the only success result, and it means Cabinet and
                                    // User now come from this call.
                                    return true;
                                }
                                else
                                {
                                    // A null result counts as failure; Cabinet and User keep what
                                    // they held before, which is null if no earlier Sync
                                    // succeeded.
                                    Online.Framework.OnlineLog.Error(string.Format("Echec de la gestion des entrées pour le cabinet guid {0}, utilisateur guid {1}", guid, currentSession.GetUserGUID().Value));
                                    return false;
                                }
                            }
                            catch (Exception ex)
                            {
                                Online.Framework.OnlineLog.Error(string.Format("Echec de la gestion des entrées pour le cabinet guid {0}, utilisateur guid {1}", guid, currentSession.GetUserGUID().Value), ex);
                                return false;
                            }
                        }
                    }
                    
                    // Reached only when the timezone or the user GUID was null.
                    Online.Framework.OnlineLog.Error("Une erreur s'est produite lors de la lecture de l'identifiant d'un utilisateur du cabinet " + guid + "depuis les claims");
                    return false;
                }

            }
            catch (Exception e)
            {
                OnlineLog.Error("Echec non gérée dans la création ou la mise à jour d'information cabinet, utilisateur et/ou praticien ", e);

                return false;
            }
        }
        
        /// <summary>
        /// Retourne l'id du role à partir du nom passé
        /// </summary>
        /// <param name="context"></param>
        /// <param name="roleName"></param>
        /// <returns></returns>
        int? GetRoleId(TorleZaContext context, string roleName)
        {
            // Returns the RoleId of the first role whose upper-cased RoleName equals roleName
            // exactly as passed, or null when no role matches.
            AppRole role = context.Roles.FirstOrDefault(r => r.RoleName.ToUpper() == roleName);
            if (role == null) return null;

            return role.RoleId;
        }

        /// <summary>
        /// Enregistre l'ensemble des log incluant les valeurs d'entrées
        /// </summary>
        /// <param name="input"></param>
        /// <param name="entries"></param>
        /// <param name="expiresAt"></param>
        void SaveLogs(ManageCabinetEntriesParam input, ManageCabinetEntries entries, string expiresAt)
        {
            // Builds one block of text so the whole summary goes out as a single log entry at
            // warning level.
            StringBuilder logs = new StringBuilder();
            // The header uses the server's local time, written as year-month-day and
            // hour:minute:second on a 24-hour clock.
            logs.AppendLine("----------------" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "-------------------");
            logs.AppendLine(string.Format("Gestion réussie pour le cabinet id {0}, utilisateur id {1}", Cabinet.CabinetId, User.UserId));
            logs.AppendLine();
            logs.AppendLine("*****************");
            logs.AppendLine("Valeurs d'entrées");
            logs.AppendLine("CabinetGuid : " + input.CabinetGuid);
            logs.AppendLine("TimeZone : " + input.TimeZone);
            logs.AppendLine("UserGuid : " + input.UserGuid);
            logs.AppendLine("NbPraticien : " + input.NbPraticien);
            logs.AppendLine("UserFriendlyName : " + input.UserFriendlyName);
            logs.AppendLine("UserPraticienIndex : " + input.UserPraticienIndex);
            logs.AppendLine("UserRoleName : " + input.UserRoleName);
            logs.AppendLine("*****************");
            logs.AppendLine("Expires At: " + expiresAt);
            logs.AppendLine();

            // The four flags are tested independently, so a call that both created and updated
            // records logs one line for each; the practitioner line appears only when its count is
            // above zero.
            if (entries.CabinetHasBeenCreated)
            {
                logs.AppendLine(string.Format("Le cabinet {0} avec Guid {1} a été créé", Cabinet.CabinetId, Cabinet.CabinetGuid));
            }

            if (entries.CabinetHasBeenUpdated)
            {
                logs.AppendLine(string.Format("Le cabinet {0} avec Guid {1} a été mis à jour", Cabinet.CabinetId, Cabinet.CabinetGuid));
            }

            if (entries.UserHasBeenCreated)
            {
                logs.AppendLine(string.Format("L'utilisateur {0} avec Guid {1} a été créé", User.UserId, User.UserGuid));
            }

            if (entries.UserHasBeenUpdated)
            {
                logs.AppendLine(string.Format("L'utilisateur {0} avec Guid {1} a été mis à jour", User.UserId, User.UserGuid));
            }

            if (entries.NbPraticiensCreated > 0)
            {
                logs.AppendLine(string.Format("Nb de praticiens créés : {0}", entries.NbPraticiensCreated));
            }

            logs.AppendLine("------------------------------------------------------");

            Online.Framework.OnlineLog.Warning(logs.ToString());
        }

    }
}
