using Business.Data.BTR;
using Business.Data.Sync.Helpers;
using InteropOW_C;
using Xunit;

namespace BusinessDataSync.Tests
{
    public class EngineTests
    {
        // ---- the job: HostSyncService starts the engine with the service and stops it with the service ----

        [Fact]
        public void TheEngineIsStartedAndItsStopClosesTheFilesOpen()
        {
            using (var practice = new Practice())
            {
                var engine = new BtrieveEngineHelper(true);
                var sms = new SMSBaseModel();
                sms.SetConnectionPath(practice.Path);
                Assert.Equal(StatusBtr.Ok, sms.Open(OpenModeBtr.Normal));
                object day = null;
                Assert.Equal(StatusBtr.eof, sms.NextIndexRecord(ref day));
                engine.Stop();
                // No engine process was launched: the engine (the stand-in library) was already there.
                Assert.False(engine.Initialized);
                day = null;
                Assert.Equal(StatusBtr.B_FILE_NOT_OPEN, sms.NextIndexRecord(ref day));
                sms.Close();
            }
        }
    }
}
