using System;
using System.Collections.Concurrent;
using System.IO;
using System.ServiceModel;
using System.Threading.Tasks;
using Cyvelix.TaskService.Model;
using Cyvelix.TaskService.Model.Discovery;
using CYVORIA.Contract;
using CYVORIA.Contract.Data;
using Online.Framework;
using Xunit;
using TaskFactory = Cyvelix.TaskService.Model.Factory.TaskFactory;

namespace TaskService.Tests
{
    /// <summary>
    /// A patient sync service on loopback net.tcp, as HostSyncService hosts them with Binding=net.tcp://: it answers
    /// Open and IsAlive as told, reports a status to its caller on Synchronize and keeps the calls it got.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class PatientSyncService : IPatientSync
    {
        public OpenReturn OpenResult = OpenReturn.Success;
        public bool Alive = true;
        public BlockingCollection<string> Calls { get; } = new BlockingCollection<string>();

        public OpenReturn Open(string path = null, string login = null, string psw = null) { Calls.Add("Open"); return OpenResult; }
        public void Close() { Calls.Add("Close"); }
        public bool IsAlive() { Calls.Add("IsAlive"); return Alive; }

        public Task Synchronize()
        {
            Calls.Add("Synchronize");
            OperationContext.Current.GetCallbackChannel<ITaskStatusCallback>().OnStatus(new StatusArg { WorkName = "patients", CompletedWork = 3, TotalWork = 3 });
            return Task.FromResult(0);
        }

        public string Next()
        {
            string call;
            Assert.True(Calls.TryTake(out call, TimeSpan.FromMinutes(1)), "no call reached the service");
            return call;
        }
    }

    public sealed class SyncTaskTests : IDisposable
    {
        private readonly PatientSyncService _service = new PatientSyncService();
        private readonly ServiceHost _host;
        private readonly string _address = string.Format("net.tcp://localhost:{0}/Cyvelix/Sync/Patient", Helpers.FreePort());
        private readonly string _log = Path.Combine(Path.GetTempPath(), "tasklog-" + Guid.NewGuid().ToString("N") + ".log");

        public SyncTaskTests()
        {
            OnlineLog.Logger = new LogManager(_log);
            _host = new ServiceHost(_service);
            _host.AddServiceEndpoint(typeof(IPatientSync), new NetTcpBinding(SecurityMode.None), _address);
            _host.Open();
        }

        private IBaseTask NewTask(string address = null)
        {
            var info = new WCFServiceInfo { Address = new EndpointAddress(address ?? _address), ContractObjectType = typeof(IPatientSync), Name = "IPatientSync" };
            // Built off the test's synchronization context, as the finder's events build it.
            IBaseTask task = Task.Run(() => TaskFactory.TaskFromSyncService(info)).Result;
            if (address == null)
                Assert.Equal("Open", _service.Next());
            return task;
        }

        [Fact]
        public void TaskFactoryBuildsASyncTaskThatChecksAndSynchronizesEveryDelayThenReleasesIt()
        {
            IBaseTask task = NewTask();
            Assert.Equal("PatientSynchroRaiser", task.Info.UniqueName);
            Assert.Equal("SyncPatientService", task.Info.ServiceName);

            ((IRecurringTask)task).SetTimeSpan(TimeSpan.FromMilliseconds(100));
            for (int i = 0; i < 2; i++)
            {
                Assert.Equal("IsAlive", _service.Next());
                Assert.Equal("Synchronize", _service.Next());
            }
            Helpers.WaitFor(_log, "Task patients :  3 of 3");

            task.Release();
            while (_service.Next() != "Close") { }
            task.Release();   // again, as its finalizer does
        }

        [Theory]
        [InlineData(OpenReturn.NotAvailable, true)]
        [InlineData(OpenReturn.FailedBadToken, false)]
        public void AFailedReopenMarksTheTaskForResetOnlyWhenTheServiceIsNotAvailable(OpenReturn open, bool reset)
        {
            _service.OpenResult = open;
            _service.Alive = false;
            IBaseTask task = NewTask();

            task.Run();     // not alive: the channel is dropped
            Assert.Equal("IsAlive", _service.Next());
            task.Run();     // reopened: refused
            while (_service.Next() != "Open") { }
            Assert.Equal(reset, ((IResetableTask)task).NeedToBeReset);
            // Stopping the Windows service goes through the SCM, which Mono lacks: logged by Run.
            Helpers.WaitFor(_log, "unable to create or open task.");

            _service.OpenResult = OpenReturn.Success;
            _service.Alive = true;
            task.Run();
            while (_service.Next() != "Synchronize") { }
            task.Release();
        }

        /// <summary>
        /// HostSyncService's own patient service, hosted as its Program hosts it with Binding=net.tcp://: the task opens it
        /// and asks whether it is alive. Without the platform (Mono can't make its issued-token channels) Open
        /// answers No and IsAlive false, so the task reports it not alive and never synchronizes.
        /// </summary>
        [Fact]
        public void AgainstThePatientServiceOf008TheTaskOpensItAndFindsItNotAliveWithoutThePlatform()
        {
            string address = string.Format("net.tcp://localhost:{0}/Cyvelix/Sync/Patient", Helpers.FreePort());
            var host = new HostSyncService.Model.ServiceHostModel(typeof(CYVORIA.SyncPatientService));
            host.AddServiceEndpoint(typeof(IPatientSync), new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = int.MaxValue }, address);
            host.StartManual();
            try
            {
                IBaseTask task = NewTask(address);
                Helpers.WaitFor(_log, "SyncPatientService.Open - https://127.0.0.1:43310/PatientProvider.svc");
                task.Run();
                string log = Helpers.WaitFor(_log, "SyncTask.Run - " + task.Info.Description + " seems not alive.");
                Assert.DoesNotContain("Synchronize Patient", log);
                task.Release();
            }
            finally
            {
                host.StopManual();
            }
        }

        public void Dispose()
        {
            _host.Abort();
            ((LogManager)OnlineLog.Logger).Close();
            File.Delete(_log);
        }
    }
}
