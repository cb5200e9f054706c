/*
 * Builds five sync service hosts that share one binding. It runs them either under the Windows
 * service control manager or from a console until Enter is pressed. Main reads Port, Service and
 * Binding from the command line, sets up the log file and picks a binding from the Binding prefix.
 * It then gives each host its endpoint, plus UDP discovery in http mode, before anything starts.
 * In service mode the Service argument limits the run to the host whose ServiceName matches it; in
 * console mode all five start in a fixed order and close in reverse.
 */
namespace HostSyncService
{
    using Business.Data.Sync.Helpers;
    using HostSyncService.Model;
    using Cyvelix.Core.Application.ParamParser;
    using CYVORIA;
    using CYVORIA.Contract;
    using Online.Framework;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using System.ServiceModel.Discovery;
    using System.ServiceProcess;

    internal class Program
    {
        private const string ParamHostPort = "Port";
        private const string ParamServiceName = "Service";
        private const string ParamHostBinding = "Binding";

        private static void Main(string[] args)
        {
            ParamsReaderCommandline parser = new ParamsReaderCommandline();

            // Blocks on the parser's task; when it reports false, every parameter keeps its
            // default below.
            bool fParams = parser.Extract(args).Result;

            int nPort = 65143;
            string serviceToInstall = null;
            var binding = "http://";

            if (fParams)
            {
                object obj = null;
                // Each value is used only if the parser returns the requested type; otherwise the
                // default stays.
                obj = parser.GetValue(ParamHostPort, typeof(int));
                if (obj != null && obj is int)
                    nPort = (int)obj;

                obj = parser.GetValue(ParamServiceName, typeof(string));
                if (obj != null && obj is string)
                    serviceToInstall = (string)obj;

                obj = parser.GetValue(ParamHostBinding, typeof(string));
                if (obj != null && obj is string)
                    binding = (string)obj;
            }

            // The file name joins the Service argument and the start time. For example,
            // Service=SyncSMSService gives a name starting CYVORIA-SyncSMSService; with no Service
            // argument that part is empty.
            OnlineLog.Logger = new LogManager(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
                + @"\Cyvelix Software\CyvelixSyncService\CYVORIA-" 
                + serviceToInstall 
                + DateTime.Now.ToString("yyyy-MM-dd HH mm ss") 
                + @".log");

            // Takes the first non-empty name from the helper, falling back to localhost. It only
            // feeds the http address.
            string localhostName = ApplicationHelper.LocalhostNames().FirstOrDefault(name => !string.IsNullOrEmpty(name));
            if (string.IsNullOrEmpty(localhostName))
                localhostName = "localhost";

            Uri serverUri = new Uri(string.Format(@"http://" + localhostName + ":{0}", nPort));
            System.ServiceModel.Channels.Binding httpBinding;
            // net.tcp: every host listens on localhost, each on its own port (Port, Port+1... in the order
            // below), without discovery; http: all of them share Port through the duplex http binding,
            // discoverable.
            bool isTcp = binding.StartsWith("net.tcp://");
            Func<int, string> hostUri = n => isTcp ? string.Format("{0}localhost:{1}/", binding, nPort + n) : serverUri.ToString();
            if (isTcp)
            {
                // No transport security, and a message size limit of int.MaxValue, so messages
                // larger than the default limit are accepted.
                httpBinding = new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = int.MaxValue };
            }
            else if (binding.StartsWith("http://"))
            {
                // Duplex http binding with security off. The same binding object is shared by all
                // five endpoints.
                var dualBinding = new WSDualHttpBinding();
                dualBinding.Security.Mode = WSDualHttpSecurityMode.None;
                httpBinding = dualBinding;
            }
            else
            {
                OnlineLog.Error("AG_SYNC", "HostSyncService - CYVORIA windows service not started.", new NotImplementedException("Binding not implemented!"));
                return;
            }

            List<ServiceBase> tabService = new List<ServiceBase>();
            ServiceHostModel svcHost = null;
            ServiceHostModel svcPatientHost = null;
            ServiceHostModel svcrdvHost = null;
            ServiceHostModel svcSMSHost = null;
            ServiceTokenManagerHostModel svcTokenHost = null;

            // The token host uses index 0, so in tcp mode it listens on Port itself.
            svcTokenHost = new ServiceTokenManagerHostModel(typeof(TokenManager));
            svcTokenHost.AddServiceEndpoint(typeof(ITokenManagerService), httpBinding, hostUri(0) + "Cyvelix/TokenRefresh");

            if (!isTcp)
            {
                // ajout du endpoint gérant le discovery
                svcTokenHost.AddServiceEndpoint(new UdpDiscoveryEndpoint());

                // activation du mode discoverable
                svcTokenHost.Description.Behaviors.Add(new ServiceDiscoveryBehavior());
            }
            // The list order is the order ServiceBase.Run receives the services in when no Service
            // argument is given.
            tabService.Add(svcTokenHost);

            // AddServiceEndpoint creates the underlying host, which is why Description is not null
            // when the discovery behavior is added below.
            svcHost = new ServiceHostModel(typeof(SyncCabinetConfigService));
            svcHost.AddServiceEndpoint(typeof(ICabConfigSync), httpBinding, hostUri(1) + "Cyvelix/Sync/Cabinet");

            if (!isTcp)
            {
                // ajout du endpoint gérant le discovery
                svcHost.AddServiceEndpoint(new UdpDiscoveryEndpoint());

                // activation du mode discoverable
                svcHost.Description.Behaviors.Add(new ServiceDiscoveryBehavior());
            }
            tabService.Add(svcHost);

            svcPatientHost = new ServiceHostModel(typeof(SyncPatientService));
            svcPatientHost.AddServiceEndpoint(typeof(IPatientSync), httpBinding, hostUri(2) + "Cyvelix/Sync/Patient");

            if (!isTcp)
            {
                // ajout du endpoint gérant le discovery
                svcPatientHost.AddServiceEndpoint(new UdpDiscoveryEndpoint());

                // activation du mode discoverable
                svcPatientHost.Description.Behaviors.Add(new ServiceDiscoveryBehavior());
            }
            tabService.Add(svcPatientHost);

            svcrdvHost = new ServiceHostModel(typeof(SyncRDVService));
            svcrdvHost.AddServiceEndpoint(typeof(IAppointementSync), httpBinding, hostUri(3) + "Cyvelix/Sync/Appointement");

            if (!isTcp)
            {
                // ajout du endpoint gérant le discovery
                svcrdvHost.AddServiceEndpoint(new UdpDiscoveryEndpoint());

                // activation du mode discoverable
                svcrdvHost.Description.Behaviors.Add(new ServiceDiscoveryBehavior());
            }
            tabService.Add(svcrdvHost);

            svcSMSHost = new ServiceHostModel(typeof(SyncSMSService));
            svcSMSHost.AddServiceEndpoint(typeof(ISMSSync), httpBinding, hostUri(4) + "Cyvelix/Sync/SMS");

            if (!isTcp)
            {
                // ajout du endpoint gérant le discovery
                svcSMSHost.AddServiceEndpoint(new UdpDiscoveryEndpoint());

                // activation du mode discoverable
                svcSMSHost.Description.Behaviors.Add(new ServiceDiscoveryBehavior());
            }
            tabService.Add(svcSMSHost);

            // start Btrieve Engine
            BtrieveEngineHelper helper = new BtrieveEngineHelper(true);

            // Under the service control manager, ServiceBase.Run blocks until the services stop,
            // and each service opens its host in its own OnStart rather than here.
            if (!Environment.UserInteractive)
            {
                OnlineLog.Info("AG_SYNC", "HostSyncService - CYVORIA windows service started.");
                if (String.IsNullOrWhiteSpace(serviceToInstall))
                    ServiceBase.Run(tabService.ToArray());
                else
                {
                    // Matches ServiceName, which for ServiceHostModel is the service type name. If
                    // no host matches, nothing runs and Main goes straight on to stopping the
                    // engine helper.
                    ServiceBase newService = tabService.Find(s => s.ServiceName == serviceToInstall);
                    if (null != newService)
                        ServiceBase.Run(newService);
                }
            }
            else
            {
                try
                {
                    // Started in list order. An exception from any start or stop skips the
                    // remaining calls and is logged below.
                    svcTokenHost.StartManual();
                    svcHost.StartManual();
                    svcPatientHost.StartManual();
                    svcrdvHost.StartManual();
                    svcSMSHost.StartManual();

                    OnlineLog.Info("AG_SYNC", "HostSyncService - CYVORIA self hosted started.");

                    // The hosts stay open until a line is read from the console.
                    Console.ReadLine();

                    // Closed in the reverse of the start order, token host last.
                    svcSMSHost.StopManual();

                    svcrdvHost.StopManual();
                    svcrdvHost = null;

                    svcPatientHost.StopManual();
                    svcPatientHost = null;

                    svcHost.StopManual();
                    svcHost = null;

                    svcTokenHost.StopManual();
                    svcTokenHost = null;
                }
                catch(Exception ex)
                {
                    OnlineLog.Error("AG_SYNC", "HostSyncService - Unable to start sync services.", ex);
                }
            }

            // Reached after ServiceBase.Run returns or after the console run ends, whether it
            // succeeded or was logged as failed.
            helper.Stop();
            OnlineLog.Info("HostSyncService - CYVORIA Closed.");
        }
    }
}
