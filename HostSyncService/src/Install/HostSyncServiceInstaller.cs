/*
 * Registers five Windows services that share one service process installer, so that installing the
 * assembly sets up all of them together. The process installer applies the account settings and
 * each service installer adds one service by name.
 */
namespace HostSyncService.Install
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Configuration.Install;
    using System.ServiceProcess;

    /// <summary>
    /// RunInstaller(true) lets installation tools such as InstallUtil find and run this installer.
    /// </summary>
    [RunInstaller(true)]
    public class HostSyncServiceInstaller : Installer
    {
        ServiceProcessInstaller process;
        /// <summary>
        /// Each entry installs one service under the given name. All of them run under the single
        /// process installer's account settings.
        /// </summary>
        List<ServiceInstaller> services = new List<ServiceInstaller>
        {
            new ServiceInstaller
            {
                ServiceName = "TokenManager"
            },
            new ServiceInstaller
            {
                ServiceName = "SyncCabinetConfigService"
            },
            new ServiceInstaller
            {
                ServiceName = "SyncPatientService"
            },
            new ServiceInstaller
            {
                ServiceName = "SyncRDVService"
            },
            new ServiceInstaller
            {
                ServiceName = "SyncSMSService"
            }
        };
        public HostSyncServiceInstaller()
        {
            process = new ServiceProcessInstaller();
            process.Password = null;
            process.Username = null;
            // The process installer is added before the service installers, which they need for
            // their account settings.
            Installers.Add(process);

            foreach (ServiceInstaller si in services)
            {
                Installers.Add(si);
            }
        }
    }
}
