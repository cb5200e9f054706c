using System;

namespace ManagerDAL.Manager
{
    using System.Data.Sql;

    using Cyvelix.Core.Diagnostic;



    /// <summary>
    /// Classe de gestion de Action
    /// </summary>
    public class ActionManager
    {
        /// <summary>
        /// Creer une nouvelle Action
        /// </summary>
        /// <param name="idCabinet">Id du cabinet</param>
        /// <param name="action">action effectue</param>
        /// <param name="description">description de l'action</param>
        /// <returns>true : succes, false : echec</returns>
        public static bool creerAction(string idCabinet, string action, string description)
        {
            // Any failure of the web log write is swallowed here, so callers learn of it only
            // through the false return value.
            try
            {
                RequestHelper.addLoggeurWeb(idCabinet, action, description);
                return true;
            }
            catch (Exception e)
            {
                // The exception is not rethrown, so this local log entry is its only trace.
                CyvelixLog.Error("Impossible de creer une action", e);
                return false;
            }
        }
    }
}
