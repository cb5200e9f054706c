/*
 * Builds the service addresses from app settings, with fallback defaults. Fixed endpoints are
 * computed once, at type initialization, from the host HoteDef picks at that moment.
 * GetUrlUploadConfigreasons and GetMiniUrl ask HoteDef on each call, so creating or removing
 * test.txt later changes only those two.
 */
using System;
using System.IO;
using System.Configuration;

namespace ManagerDAL
{
    /// <summary>
    /// this serves to manage the url for cyvelix
    /// </summary>
    public static class UrlManager
    {
        /// <summary>
        /// The fallback applies only when the key is absent; an empty setting is kept.
        /// </summary>
        public static string HoteTest = ConfigurationManager.AppSettings["HoteTest"] ?? "https://sandbox.booking-portal.example";

        public static string Hote = ConfigurationManager.AppSettings["Hote"] ?? "https://www.booking-portal.example";


       
        public static string UrlNewRdv = ConfigurationManager.AppSettings["UrlNewRdv"] ?? "http://sync-relay.example/Webapp/ListRdvs.json";

       
        /// <summary>
        /// Static initializers run in textual order, so HoteTest and Hote must stay above this
        /// first HoteDef use, or it would return null.
        /// </summary>
        public static string UrlPurgeTime = HoteDef()+ "/cyvelix/scheduling/v1/slots/delete";

       
        public static string UrlGetStructure = HoteDef()+ "/hcportal/v1/practices/";

      
        public static string UrlGetAppoitement = HoteDef()+ "/cyvelix/scheduling/v1/appointments/pending-by-practice/";

        public static string UrlAceptAppoitement = HoteDef()+ "/cyvelix/scheduling/v1/appointments/mark-synced";

        public static string UrlDeclineAppoitement = HoteDef()+ "/cyvelix/scheduling/v1/appointments/mark-failed";

       
        public static string UrlUploadConfigTime = HoteDef()+ "/cyvelix/scheduling/v1/slots/upload/";

        public static string serverFTPImage = ConfigurationManager.AppSettings["serverFTPImage"] ?? "ftp://sync-relay.example/";


        public static string serverNodeJs = ConfigurationManager.AppSettings["serverNodeJs"] ?? "http://sync-relay.example:8080";

    
        public static string serverNodeJsTrace = ConfigurationManager.AppSettings["serverNodeJsTrace"] ?? "http://sync-relay.example:8081/Action/";

        public static string GetUrlUploadConfigreasons(string IdCabinet)
        {
            return HoteDef() + "/hcportal/v1/practices/"+IdCabinet+ "/scheduling/configuration";

        }
        public static string GetMiniUrl(string IdCabinet, string AliasCabinet)
        {
            // Only spaces change, e.g. "Centre Nord" becomes "Centre-Nord"; a null alias throws.
            string new_aliasCabinet = AliasCabinet.Replace(' ', '-');
            return HoteDef() + "/hcportal/v1/practices/" + IdCabinet + "/homeAlias/"+new_aliasCabinet+"/";
        }
        public static string HoteDef()
        {
            // Relative path, checked against the process's current directory.
            if (File.Exists("test.txt"))
                return HoteTest;

            return Hote;
        }

    }
}
