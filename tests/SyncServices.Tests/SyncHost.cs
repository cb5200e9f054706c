/*
 * Builds one environment that the sync-service tests share. It makes a data folder with mkbtrdata,
 * points the installation registry key at it through a private registry folder, starts the token
 * server named by TokenEndpoint, and inserts a details record that holds the licence. It then
 * opens five WCF hosts, each on a free loopback port. Open records each contract's address, so
 * Token and Sync can build client channels from it. Details opens CABDETAI.DAT for each read or
 * write and closes it again. Dispose stops the hosts, then the engine and the token server, and
 * then deletes both temporary folders.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Business.Data.BTR;
using Business.Data.Sync.Helpers;
using CYVORIA;
using CYVORIA.Contract;
using CYVORIA.Contract.Data;
using HostSyncService.Model;
using InteropOW_C;
using Microsoft.Win32;
using Tests.Shared;
using Xunit;

// The engine, the registry and TokenManager's Open gate are process-wide: no test runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SyncServices.Tests
{
    /// <summary>
    /// Tests marked [Collection("host")] share one SyncHost, built before the first of them and
    /// disposed after the last.
    /// </summary>
    [CollectionDefinition("host")]
    public class HostCollection : ICollectionFixture<SyncHost> { }

    /// <summary>
    /// HostSyncService's five hosts opened as its Program opens them with Binding=net.tcp:// (one port each), over a
    /// practice's data folder made by stubs/btrieve and found through the installation's registry key,
    /// with the sign-in stand-in at the address of App.config.
    /// </summary>
    public sealed class SyncHost : IDisposable
    {
        /// <summary>The practice's licence number, numclient_cab of the stand-in's account.</summary>
        public const string CodeClient = "100001";
        /// <summary>
        /// These credentials must match an account in accounts.json, and the tests expect GuidCab
        /// as the guid_cab claim of its tokens.
        /// </summary>
        public const string Login = "cabinet";
        public const string Password = "cabinet-password";
        public const string GuidCab = "6f1d2c44-9b1e-4c55-8d0a-3c7e52a1b0f1";
        /// <summary>
        /// The tests expect ResetCreditential to write kept credentials to this path when
        /// dontForget is true.
        /// </summary>
        public static readonly string CredentialsFile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
            + @"\Cyvelix Software\CyvelixSyncService\Data\DF.dat";

        /// <summary>
        /// Hosts and clients use this same binding, with security off and the message size limit
        /// raised to int.MaxValue.
        /// </summary>
        public static readonly Binding Binding = new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = int.MaxValue };

        /// <summary>
        /// A new folder for each fixture, so its registry data starts empty.
        /// </summary>
        private readonly string _registry = Path.Combine(Path.GetTempPath(), "reg-" + Guid.NewGuid().ToString("N"));
        private readonly List<ServiceHostModel> _hosts = new List<ServiceHostModel>();
        private readonly Dictionary<Type, string> _addresses = new Dictionary<Type, string>();
        private readonly BtrieveEngineHelper _engine;

        public string Data { get; } = Path.Combine(Path.GetTempPath(), "sync-" + Guid.NewGuid().ToString("N"));
        public TokenServer.TokenServer Server { get; }

        /// <summary>
        /// Order matters: the registry path is set before any registry access, the data folder
        /// exists before the key points to it, and the licence is in CABDETAI.DAT before the
        /// services open.
        /// </summary>
        public SyncHost()
        {
            // The installation's registry key, kept in a folder of the test's own (read once per process).
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", _registry);
            MkBtrData.Create(Data, 1);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Cyvelix.Core.Juliew.Registries.KRoot))
                key.SetValue("datas", Data);

            // Only the scheme, host and port of TokenEndpoint are kept as the server's base
            // address.
            Server = new TokenServer.TokenServer(new Uri(ConfigurationManager.AppSettings["TokenEndpoint"]).GetLeftPart(UriPartial.Authority),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "accounts.json"));
            Server.Start();

            _engine = new BtrieveEngineHelper(true);
            // The practice software keeps the licence in CABDETAI.DAT.
            Details(insert: new CabinetDetails_M { CabinetDetailsId = 1, CodeClient = CodeClient, Datas = "", DatasR = "", EmailCabinet = "", reserve = "" });

            // The token manager uses its own host model type; the four sync hosts use the plain
            // one.
            Open(new ServiceTokenManagerHostModel(typeof(TokenManager)), typeof(ITokenManagerService), "Cyvelix/TokenRefresh");
            Open(new ServiceHostModel(typeof(SyncCabinetConfigService)), typeof(ICabConfigSync), "Cyvelix/Sync/Cabinet");
            Open(new ServiceHostModel(typeof(SyncPatientService)), typeof(IPatientSync), "Cyvelix/Sync/Patient");
            Open(new ServiceHostModel(typeof(SyncRDVService)), typeof(IAppointementSync), "Cyvelix/Sync/Appointement");
            Open(new ServiceHostModel(typeof(SyncSMSService)), typeof(ISMSSync), "Cyvelix/Sync/SMS");
        }

        private void Open(ServiceHostModel host, Type contract, string path)
        {
            // Port 0 makes the system choose a free loopback port; the listener is stopped at once
            // so the WCF host can bind to that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // The address is keyed by contract type for Token and Sync; opening the same contract
            // again would overwrite it.
            _addresses[contract] = string.Format("net.tcp://localhost:{0}/{1}", port, path);
            host.AddServiceEndpoint(contract, Binding, _addresses[contract]);
            host.StartManual();
            // A host is listed only after StartManual returns, so Dispose stops only hosts that
            // started.
            _hosts.Add(host);
        }

        /// <summary>
        /// The practice's details record (CABDETAI.DAT), after <paramref name="change"/> is written to it;
        /// <paramref name="insert"/> makes it first.
        /// </summary>
        public CabinetDetails_M Details(Action<CabinetDetails_M> change = null, CabinetDetails_M insert = null)
        {
            using (var model = new CabinetDetailsModel())
            {
                model.SetConnectionPath(Path.Combine(Data, "CABDETAI.DAT"));
                Assert.Equal(StatusBtr.Success, model.Open(OpenModeBtr.DefaultMode));
                try
                {
                    // The insert takes the id by ref; the record returned is the one read back
                    // from the file, not the insert object.
                    object id = insert?.CabinetDetailsId;
                    if (insert != null)
                        Assert.True(model.InsertBTRVRow(insert, ref id));
                    id = null;
                    model.NextIndexRecord(ref id);
                    var details = (CabinetDetails_M)model.GetBTRVRow(id);
                    if (change != null)
                    {
                        // The caller's change is applied to the record just read, and
                        // UpdateBTRVRow writes it back, so the returned object holds the change.
                        change(details);
                        Assert.True(model.UpdateBTRVRow(details));
                    }
                    return details;
                }
                finally
                {
                    // Closing in finally keeps a failed assert from leaving the file open for the
                    // next call.
                    model.Close();
                }
            }
        }

        public ITokenManagerService Token()
        {
            // Each call builds a new factory and channel, so a session that one call ends does not
            // affect the next.
            return new ChannelFactory<ITokenManagerService>(Binding, _addresses[typeof(ITokenManagerService)]).CreateChannel();
        }

        public IBaseSyncDataService Sync(Type contract, ITaskStatusCallback callback)
        {
            // DuplexChannelFactory<T> needs T, so the type is made from the contract at run time;
            // for example, typeof(IPatientSync) gives DuplexChannelFactory<IPatientSync>. The
            // callback's InstanceContext receives the service's OnStatus calls.
            var factory = (ChannelFactory)Activator.CreateInstance(typeof(DuplexChannelFactory<>).MakeGenericType(contract),
                new InstanceContext(callback), Binding, new EndpointAddress(_addresses[contract]));
            // The CreateChannel overload without parameters is found by reflection. The cast
            // requires the contract to derive from IBaseSyncDataService.
            return (IBaseSyncDataService)factory.GetType().GetMethod("CreateChannel", Type.EmptyTypes).Invoke(factory, null);
        }

        public void Dispose()
        {
            foreach (ServiceHostModel host in _hosts)
                host.StopManual();
            _engine.Stop();
            Server.Dispose();
            // An IOException from either delete is swallowed; if the first delete throws, the
            // registry folder is not deleted.
            try { Directory.Delete(Data, true); Directory.Delete(_registry, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// A caller of the sync services: keeps the status reports they send back.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class StatusReports : ITaskStatusCallback
    {
        /// <summary>
        /// With no synchronization context and Multiple concurrency, callbacks run on WCF threads,
        /// which add reports while a test thread waits to take them.
        /// </summary>
        public BlockingCollection<StatusArg> Received { get; } = new BlockingCollection<StatusArg>();

        public void OnStatus(StatusArg arg)
        {
            Received.Add(arg);
        }
    }
}
