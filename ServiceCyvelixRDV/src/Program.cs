using System;
using System.Configuration;
using System.IO;
using System.Threading;
using Cyvelix.Core.Diagnostic;
using ManagerDAL.Manager;

namespace ServiceCyvelixRDV
{
    /// <summary>
    /// The booking service that the Checker keeps running and the tray program (WpfCClient) starts
    /// and stops: it pulls the practice's online bookings into the diary when the relay finds the
    /// practice's licence valid (refused, it logs it and pulls nothing), then waits PullInterval
    /// seconds, until it is killed.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            CyvelixLog.Logger = new LogManager(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Cyvelix Software", "CyvelixRDV", "Log", "ServiceCyvelixRDV_" + DateTime.Now.ToString("yyyy_MM_dd__HH_mm_ss") + ".log"), false, true);
            int pause = int.Parse(ConfigurationManager.AppSettings["PullInterval"] ?? "60");
            while (true)
            {
                try
                {
                    string idCabinet = CabinetManager.GetIdCabinet();
                    if (LicenceManager.IfLicenceIsValid(idCabinet))
                        AppointementManager.getandaddappointement(idCabinet);
                    else
                        CyvelixLog.Warning("Licence refusée pour le cabinet " + idCabinet + " : aucun rendez-vous récupéré");
                }
                catch (Exception ex)
                {
                    CyvelixLog.Error("Echec de la récupération des rendez-vous", ex);
                }
                Thread.Sleep(TimeSpan.FromSeconds(pause));
            }
        }
    }
}
