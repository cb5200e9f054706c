/*
 * Checks, for four sync contracts, that a service built by the shared SyncHost answers No to Open
 * and false to IsAlive. A Synchronize call on it must still send its caller a started status and
 * then a finished one, and the finished one's WorkName must be the expected message.
 */
using System;
using CYVORIA.Contract;
using CYVORIA.Contract.Data;
using Xunit;

namespace SyncServices.Tests
{
    /// <summary>
    /// Every class in the "host" collection shares one SyncHost fixture, which xUnit passes to the
    /// constructor.
    /// </summary>
    [Collection("host")]
    public class SyncServiceTests
    {
        private readonly SyncHost _host;

        public SyncServiceTests(SyncHost host)
        {
            _host = host;
        }

        [Theory]
        [InlineData(typeof(ICabConfigSync), "Synchronize Cabinet config Failed.")]
        [InlineData(typeof(IPatientSync), "Synchronize Patient Ended.")]
        [InlineData(typeof(IAppointementSync), "Synchronize Appointements Failed.")]
        [InlineData(typeof(ISMSSync), "Synchronize SMS Ended.")]
        public void EachSyncServiceOpensSynchronizesAndClosesReportingToItsCaller(Type contract, string end)
        {
            var reports = new StatusReports();
            IBaseSyncDataService service = _host.Sync(contract, reports);

            // The platform's providers are issued-token channels, which Mono can't make: Open can't reach them.
            Assert.Equal(OpenReturn.No, service.Open(null, null, null));
            Assert.False(service.IsAlive());

            service.Synchronize();
            StatusArg started, ended;
            // Each TryTake waits up to one minute. The first report must be unfinished and the
            // second finished.
            Assert.True(reports.Received.TryTake(out started, TimeSpan.FromMinutes(1)));
            Assert.False(started.Finished);
            Assert.True(reports.Received.TryTake(out ended, TimeSpan.FromMinutes(1)));
            Assert.True(ended.Finished);
            Assert.Equal(end, ended.WorkName);
            service.Close();
        }
    }
}
