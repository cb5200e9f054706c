/*
 * Decides whether this machine hosts the booking data, and pushes booking reasons and site
 * configuration to a remote service. CreateReasonExecute gathers reasons, the practice id and the
 * organization id, then sends them in one request. CreateWebSiteExecute loads the root JSON, sends
 * the configuration, then saves the root, keeping its state in the static fields.
 */
using System;
using System.Diagnostics;
using Cyvelix.Core.Diagnostic;
using Cyvelix.Core.Helpers;
using ManagerDAL.Manager;

namespace ManagerDAL
{
    public class BootManager
    {
        private static int numberOfPraticien;
        private static bool createSite;

        public static bool IsServer()
        {
             
            CyvelixLog.Info("Debut de détection du serveur");
            string path = "";
            // On a 64-bit OS the 32-bit registry branch is read; the default applies only when the
            // key exists without the value.
            if (DependManager.IsX64())
            {
                path = (string)Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\Cyvelix\\Cyvelix", "Datas", @"C:\juliew\datas\");
            }
               
            else
            {
                path = (string)Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Cyvelix\\Cyvelix", "Datas", @"C:\juliew\datas\");
            }

            // True only when the helper hands back the path unchanged; any other form makes this
            // machine a client.
            if (ApplicationHelper.GetNetworkPathFromDrive(path) == path)
            {
               
                CyvelixLog.Info("Fin de détection du serveur, ce poste sera le serveur CyvelixRDV");
                return true;
            }
            else
            {
               
                CyvelixLog.Info("Fin de détection du serveur, ce poste ne sera pas le serveur CyvelixRDV");

                return false;
            }
            
          
        }

        public static bool CreateReasonExecute()
        {
             
            var reasonJSON = Manager.reasonsManager.getreasonsFull();
            string idcab = Manager.CabinetManager.GetIdCabinet();
            var struc = Manager.StructureManager.getStructureJSON();
            // The organization id, not a web address, is passed as the third argument.
            string url = struc.organizationId;
            bool ret = RequestHelper.SendreasonsBooking(reasonJSON, idcab, url);
            return ret;

          
        }
        /// <summary>
        /// Returns the result of this call's send; false when GetRootJSON fails or an
        /// exception occurs.
        /// </summary>
        public static bool CreateWebSiteExecute()
        {
            try
            {

                // Reset so that a false GetRootJSON or an early exception returns false instead of
                // a previous call's result.
                createSite = false;
                RootManager rootManager = new RootManager();
                numberOfPraticien = Manager.PraticienManager.getNumberOfPraticien();

                if (rootManager.GetRootJSON())
                {
                    createSite = rootManager.sendConfiguration(numberOfPraticien);
                    Trace.WriteLine("fin récupération des slots disponible depuis cyvelix et fin de l'envoie , avec le resultat " + createSite.ToString());
                   
                }
                // Runs even when loading failed; if it throws after a send, the send's result is
                // still returned.
                rootManager.SaveRootToJSON();

            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
            return createSite;

        }
    }
}
