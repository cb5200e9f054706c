/*
 * Checks the two-way sync between the practice's SMS history file and an in-memory SmsPlatform.
 * Each test gets a fresh Practice folder and platform. OnFile opens the SMS model for one piece of
 * work and closes it again. Sync runs a SyncOrchestrator between a BTR provider over that open
 * file and a provider over the platform, and reports applied and total counts for each direction.
 * Records, Files and Platform turn each side into a compact string, so one assertion can check a
 * whole side after each step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Business.Data.BTR;
using Business.Data.Helpers;
using Business.Data.Sync;
using InteropOW_C;
using JaSyncProviderServices.Contract.Data;
using Microsoft.Synchronization;
using Xunit;
using static BusinessDataSync.Tests.Practice;

namespace BusinessDataSync.Tests
{
    public class SmsSyncTests : IDisposable
    {
        private readonly Practice _practice = new Practice();
        private readonly SmsPlatform _platform = new SmsPlatform();

        public void Dispose() => _practice.Dispose();

        /// <summary>
        /// Every call opens its own model on the practice folder, dated seven days before Monday.
        /// The model is closed and disposed in finally even when work throws, so a failed sync
        /// never leaves the file open for the next call.
        /// </summary>
        private T OnFile<T>(Func<SMSBaseModel, T> work)
        {
            var sms = new SMSBaseModel();
            sms.SetConnectionPath(_practice.Path, Monday.AddDays(-7));
            Assert.Equal(StatusBtr.Ok, sms.Open(OpenModeBtr.Normal));
            try { return work(sms); }
            finally { sms.Close(); sms.Dispose(); }
        }

        /// <summary>As CYVORIA's SyncSMSService runs it (Download), or the other way.</summary>
        private string Sync(SyncDirectionOrder direction) => OnFile(sms =>
        {
            SyncOperationStatistics s = new SyncOrchestrator
            {
                RemoteProvider = new BTRBasicSyncProvider(sms, typeof(SmsDataContract)),
                LocalProvider = new DataProviderServiceSyncProvider(_platform),
                Direction = direction
            }.Synchronize();
            // Each direction is shown as "applied/total". For example, two new history rows sent
            // to the platform give "down 2/2 up 0/0".
            return $"down {s.DownloadChangesApplied}/{s.DownloadChangesTotal} up {s.UploadChangesApplied}/{s.UploadChangesTotal}";
        });

        /// <summary>
        /// day is passed by ref and carries the position from one NextIndexRecord call to the next.
        /// The loop ends at the first status other than B_NO_ERROR, or when day comes back null, so
        /// an empty file gives an empty list.
        /// </summary>
        private List<SMSClient_M> Records() => OnFile(sms =>
        {
            var all = new List<SMSClient_M>();
            object day = null;
            while (sms.NextIndexRecord(ref day) == StatusBtr.B_NO_ERROR && day != null)
                all.Add((SMSClient_M)sms.GetCurrentBTRVRow());
            return all;
        });

        private string Files() => string.Join(" ", Records().Select(r => $"{r.Fiche}:{r.NomSansFiche}:{r.EtatSMS}"));

        /// <summary>
        /// Rows with IsDeleted set are left out, so a soft delete on the platform makes the row
        /// vanish from this string. Rdv uses ddHHmm, so 9:00 on the 3rd prints as 030900.
        /// </summary>
        private string Platform() => string.Join(" ", _platform.Rows.Where(s => !s.IsDeleted).Select(s => $"{s.PatientId}:{s.PatientLastName}:{s.Rdv:ddHHmm}:{s.CyvelixEncodedStatus}"));

        // ---- the job: the SMS history goes to the platform (Download, as CYVORIA asks), and takes its changes in ----

        [Fact]
        public void TheSmsHistoryIsPushedToThePlatformAndTakesItsChangesIn()
        {
            Assert.True(SmsModel.HistoriserSMS(_practice.Path, 1, 12, Monday.AddHours(9), Monday));
            Assert.True(SmsModel.HistoriserSMS(_practice.Path, 1, 0, Monday.AddHours(10), Monday, "LEROY", "Anne", "0605"));
            Assert.Equal("down 2/2 up 0/0", Sync(SyncDirectionOrder.Download));
            Assert.Equal("12::030900:69 :LEROY:031000:69", Platform());
            // A second Download with nothing new applies nothing and finds nothing, so each sync
            // only carries what changed since the last one.
            Assert.Equal("down 0/0 up 0/0", Sync(SyncDirectionOrder.Download));

            // Sent, and removed, at the practice.
            OnFile(sms =>
            {
                SMSClient_M[] rows = Records().ToArray();
                rows[0].EtatSMS = 83;
                // The state change of row 0 and the delete of row 1 happen in one open. The next
                // Download carries both, which gives "down 2/2".
                return sms.UpdateBTRVRow(rows[0]) && sms.DeleteRow(rows[1]);
            });
            Assert.Equal("down 2/2 up 0/0", Sync(SyncDirectionOrder.Download));
            Assert.Equal("12::030900:83", Platform());

            // Changed, added and removed on the platform.
            _platform.Edit(_platform.Row(s => s.PatientId == 12).SmsItemId, s => s.CyvelixEncodedStatus = 70);
            int added = _platform.Add(new SmsDataContract { PraticienId = 1, FauteuilId = 2, PatientId = 15, Rdv = Monday.AddDays(1).AddHours(8), CyvelixEncodedStatus = 69, SendAt_utc = Monday.ToUniversalTime() });
            // The edit of patient 12 and the added row are two platform changes, and Upload
            // applies both to the file.
            Assert.Equal("down 0/0 up 2/2", Sync(SyncDirectionOrder.Upload));
            Assert.Equal("12::70 15::69", Files());
            _platform.Delete(added);
            // The platform delete only sets IsDeleted, but it restamps the row. Upload therefore
            // sees one change and removes the matching row from the file.
            Assert.Equal("down 0/0 up 1/1", Sync(SyncDirectionOrder.Upload));
            Assert.Equal("12::70", Files());
            Assert.Equal("down 0/0 up 0/0", Sync(SyncDirectionOrder.Upload));
        }

        [Fact]
        public void TheSmsOfAPatientNumberedAbove65535IsPushedToThePlatform()
        {
            // 70000 does not fit in 16 bits. The expected platform string shows the patient number
            // reaching the platform whole.
            Assert.True(SmsModel.HistoriserSMS(_practice.Path, 1, 70000, Monday.AddHours(9), Monday));
            Assert.Equal("down 1/1 up 0/0", Sync(SyncDirectionOrder.Download));
            Assert.Equal("70000::030900:69", Platform());
        }
    }
}
