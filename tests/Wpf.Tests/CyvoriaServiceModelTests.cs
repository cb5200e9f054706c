/*
 * Tests the tray client's ServiceModel against an in-process WCF host of IPatientSync on a free
 * loopback port. The constructor picks the port, hosts one PatientSync object, builds the model
 * from an endpoint description, and records every status, warning and credential request the model
 * raises. Each test sets PatientSync.Answer to choose the reply to Open and reads Synchronized to
 * count Synchronize calls. xUnit builds a new instance per test, so the lists and counters start
 * empty, and Dispose closes the model before the host.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using CYVORIA.Contract;
using CYVORIA.Contract.Data;
using CYVORIAClient.Model;
using Xunit;

namespace Wpf.Tests
{
    /// <summary>
    /// CYVORIAClient's ServiceModel, the tray client's connection to one sync service, over loopback net.tcp: a patient
    /// sync service on this side answers Open as the CYVORIA services do and reports its work through the callback.
    /// </summary>
    public class CyvoriaServiceModelTests : IDisposable
    {
        /// <summary>
        /// Single instance mode matches hosting the one existing _server object; Multiple
        /// concurrency lets calls on that object overlap.
        /// </summary>
        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
        public class PatientSync : IPatientSync
        {
            public OpenReturn Answer;
            public int Synchronized;

            public OpenReturn Open(string path = null, string login = null, string psw = null) { return Answer; }
            public void Close() { }
            public bool IsAlive() { return Answer == OpenReturn.Yes; }

            public Task Synchronize()
            {
                Interlocked.Increment(ref Synchronized);
                // One status, 3 of 7 on "Patients", goes back over the caller's callback channel;
                // the test expects it as the second status, after the one from Open.
                OperationContext.Current.GetCallbackChannel<ITaskStatusCallback>()
                    .OnStatus(new StatusArg { CompletedWork = 3, TotalWork = 7, WorkName = "Patients" });
                return Task.FromResult(0);
            }
        }

        private readonly PatientSync _server = new PatientSync();
        private readonly ServiceHost _host;
        private readonly ServiceModel _model;
        private readonly List<StatusArg> _status = new List<StatusArg>();
        private readonly SemaphoreSlim _statusArrived = new SemaphoreSlim(0);
        private readonly List<string> _warnings = new List<string>();
        private int _askedForCredentials;

        public CyvoriaServiceModelTests()
        {
            // Port 0 lets the system pick a free port; the listener stops right away so the host
            // can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string address = string.Format("net.tcp://127.0.0.1:{0}/Cyvelix/Sync/Patient", port);
            _host = new ServiceHost(_server);
            _host.AddServiceEndpoint(typeof(IPatientSync), new NetTcpBinding(SecurityMode.None), address);
            _host.Open();

            // As ServicesFinder describes a discovered endpoint.
            _model = new ServiceModel(new WCFServiceInfo { Name = "IPatientSync", Address = new EndpointAddress(address), ContractObjectType = typeof(IPatientSync) });
            // Callbacks can arrive on another thread, so each status is added under a lock, and
            // the semaphore is released once per status so a test can wait for a given count.
            _model.UpdateStatus += (s, arg) => { lock (_status) _status.Add(arg); _statusArrived.Release(); };
            _model.Warn += (s, w) => _warnings.Add(w.Warning);
            _model.NeedCreditential += (s, e) => _askedForCredentials++;
        }

        [Fact]
        public void OpenedService_IsAliveAndSynchronizes_ItsStatusReportsReachTheClient()
        {
            _server.Answer = OpenReturn.Yes;
            Assert.True(_model.Open());
            // A successful Open has already raised one status, and it is marked finished.
            Assert.True(_status[0].Finished);
            Assert.True(_model.IsAlive());

            _model.Synchronize();
            // Two waits, one per status: the first consumes Open's release, the second waits for
            // the callback from Synchronize.
            Assert.True(_statusArrived.Wait(TimeSpan.FromMinutes(1)) && _statusArrived.Wait(TimeSpan.FromMinutes(1)));
            lock (_status)
            {
                Assert.Equal(2, _status.Count);
                Assert.Equal("Patients", _status[1].WorkName);
                Assert.Equal(3u, _status[1].CompletedWork);
                Assert.Equal(7u, _status[1].TotalWork);
            }
            Assert.Equal(1, _server.Synchronized);
        }

        /// <summary>
        /// No raises nothing, NeedCredit raises one credential request, BadIdentity raises one
        /// warning.
        /// </summary>
        [Theory]
        [InlineData(OpenReturn.No, 0, 0)]
        [InlineData(OpenReturn.NeedCredit, 1, 0)]
        [InlineData(OpenReturn.BadIdentity, 0, 1)]
        public void RefusedOpen_ClosesTheChannel_AsksForCredentialsOrWarnsAsTheServerSays(OpenReturn answer, int credentials, int warnings)
        {
            _server.Answer = answer;
            Assert.False(_model.Open());
            Assert.Equal(credentials, _askedForCredentials);
            Assert.Equal(warnings, _warnings.Count);
            // A null status is what turns the tray icon to "no identification".
            Assert.Null(Assert.Single(_status));
            Assert.False(_model.IsAlive());
        }

        public void Dispose()
        {
            _model.Close();
            _host.Close();
        }
    }
}
