using System;
using System.IO;
using System.Net;
using Cyvelix.Core.Diagnostic;
using Cyvelix.Core.Helpers;

namespace ManagerDAL
{
    /// <summary>
    /// this is class serves to check if all depend are here before start the interface
    /// </summary>
    public class DependManager
    {

        /// <summary>
        /// this methods moves the CyvelixRdv directory to CyvelixRdvOld and creates it again
        /// </summary>
        /// <returns></returns>
        public static bool RazJson()
        {
            // Keeps one backup only: any earlier CyvelixRdvOld is deleted before the current folder
            // is moved there.
            if (Directory.Exists(PathManager.PathDirectoryJSon))
            {
                if (Directory.Exists(PathManager.PathDirectoryJSonOld))
                {
                    // The delete is outside the try, so a failure here throws to the caller
                    // instead of returning false.
                    Directory.Delete(PathManager.PathDirectoryJSonOld, true);
                }
                try
                {
                    Directory.Move(PathManager.PathDirectoryJSon, PathManager.PathDirectoryJSonOld);
                    // Its result is ignored; true is returned even if recreating the folder fails.
                    CreateDirectory();
                    return true;
                }
                catch (Exception ex)
                {
                    CyvelixLog.Error(
                        "Impossible de renommer le répertoire CyvelixRdv, Vérifier les droits d'administration ou créer le dossier CyvelixRDV dans datas avec les droits suffisants",ex);
                    return false;
                }
            }

            // With no existing folder there is nothing to back up, and nothing is created here.
            return true;
        }

        /// <summary>
        /// this methods check if the computeur is a x64 bit 
        /// </summary>
        /// <returns></returns>
        public static bool IsX64()
        {
            if (Environment.Is64BitOperatingSystem)
                return true;
           
            return false;
        }

        /// <summary>
        /// this methods check if the Website CyvelixRDV is acessible
        /// </summary>
        /// <returns></returns>
        public static bool IsWebAcess(string AdressWeb)
        {
            try
            {
                // A HEAD request only checks reachability; any status other than 200 counts as
                // unreachable, and errors are logged and return false.
                var request = (HttpWebRequest) WebRequest.Create(new Uri(AdressWeb));
                request.Method = "HEAD";

                // pas de proxy pour acéder à la page
                request.Proxy = null;


                using (var response = (HttpWebResponse) request.GetResponse())
                {
                    return response != null && response.StatusCode == HttpStatusCode.OK;
                }
            }
            catch(Exception ex)
            {
                CyvelixLog.Error("Impossible de se connecter au site CyvelixRDV",ex);
                return false;
            }
        }

        /// <summary>
        /// this methods check if application is running as administrator
        /// </summary>
        /// <returns></returns>
        public static bool IsAdministrator()
        {
            return ApplicationHelper.IsAdministrator();
        }



        /// <summary>
        /// this methods creates the path if it doesn't exist -> CyvelixRdv
        /// </summary>
        /// <returns></returns>
        public static bool CreateDirectory()
        {
            // An existing folder counts as success, so repeated calls are harmless.
            if (Directory.Exists(PathManager.PathDirectoryJSon)) return true;

            try
            {
                Directory.CreateDirectory(PathManager.PathDirectoryJSon);
                return true;
            }
            catch (Exception ex)
            {
                CyvelixLog.Error(
                    "Impossible de créer le répertoire CyvelixRdv, Vérifier les droits d'administration ou créer le dossier CyvelixRDV dans datas avec les droits suffisants",ex);
                return false;
            }
        }


        
    }
}
