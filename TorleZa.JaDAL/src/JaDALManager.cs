using System;
using System.Linq;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

using TorleZa.JaModel;
using TorleZa.JaDAL.Migrations;
using Online.Framework;

namespace TorleZa.JaDAL
{
    /// <summary>
    /// Classe contenant les méthodes génériques de manipulation de la base de données Agenda
    /// </summary>
    public class JaDALManager
    {
        #region FIELDS

        /// <summary>
        /// Texte du message d'erreur de la dernière opération à la base de données
        /// </summary>
        public static string LastError;

        #endregion

        #region CONSTRUCTEUR
        /// <summary>
        /// Constructeur statique
        /// </summary>
        static JaDALManager()
        {
            // Starts empty so GetLastError returns a non-null string before any failure.
            LastError = string.Empty;
        }

        #endregion

        #region METHODES STATIQUES

        /// <summary>
        /// Initialise la base de données.
        /// </summary>
        public static void InitialiseDatabase()
        {
            // Registers migrate-to-latest. The schema is upgraded on the first use of a
            // TorleZaContext, not here, so this call must come before any context is used.
            Database.SetInitializer<TorleZaContext>(new MigrateDatabaseToLatestVersion<TorleZaContext, Migrations.Configuration>());            
        }

        /// <summary>
        /// Récupère le message d'erreur d'une exception et la consigne dans le journal
        /// </summary>
        /// <param name="ex"></param>
        public static void ProcessException(Exception ex)
        {
            // Entity Framework wraps provider errors in exceptions whose message points to an
            // inner exception. Up to two such wrapper levels are unwrapped, so LastError holds the
            // underlying message.
            if (ex.Message.ToLower().Contains("inner") &&
                ex.Message.ToLower().Contains("exception"))
            {
                if (ex.InnerException.Message.ToLower().Contains("inner") &&
                    ex.InnerException.Message.ToLower().Contains("exception"))
                {
                    LastError = ex.InnerException.InnerException.Message;
                }
                else
                {
                    LastError = ex.InnerException.Message;
                }
            }
            else
            {
                LastError = ex.Message;
            }
            // The full exception is logged, not only the extracted message.
            OnlineLog.Error("Erreur générale sur une action liée à la base de données", ex);
        }

        /// <summary>
        /// Returns the message of the last processed exception. Because it is static, it is shared
        /// by all callers and overwritten by each new failure.
        /// </summary>
        public static string GetLastError()
        {
            return LastError;
        }
        #endregion
    }


}
