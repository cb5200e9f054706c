/*
 * Keeps the practice's patient file and an in-memory PatientPlatform alike. PatientBTRModel is
 * wrapped in BTRBasicSyncProvider as the remote side, and the orchestrator runs download then
 * upload in one pass. Sync and OnFiles each open the patient file and close it whatever happens,
 * so the model is never left open between steps. Platform lists every platform row and flags the
 * deleted ones, and Files walks the file in index order.
 */
using System;
using System.Linq;
using Business.Data.BTR;
using Business.Data.Sync;
using InteropOW_C;
using JaSyncProviderServices.Contract.Data;
using Microsoft.Synchronization;
using Xunit;

namespace BusinessDataSync.Tests
{
    public class PatientSyncTests : IDisposable
    {
        private readonly Practice _practice = new Practice();
        private readonly PatientPlatform _platform = new PatientPlatform();

        public void Dispose() => _practice.Dispose();

        /// <summary>As CYVORIA's SyncPatientService runs it: the practice's files remote, the platform local, both ways.</summary>
        private string Sync()
        {
            var patients = new PatientBTRModel();
            patients.SetConnectionPath(_practice.Path);
            Assert.Equal(StatusBtr.Success, patients.Open());
            try
            {
                SyncOperationStatistics s = new SyncOrchestrator
                {
                    RemoteProvider = new BTRBasicSyncProvider(patients, typeof(PatientDataContract)),
                    LocalProvider = new DataProviderServiceSyncProvider(_platform),
                    Direction = SyncDirectionOrder.DownloadAndUpload
                }.Synchronize();
                return $"down {s.DownloadChangesApplied}/{s.DownloadChangesTotal} up {s.UploadChangesApplied}/{s.UploadChangesTotal}";
            }
            finally { patients.Close(); patients.Dispose(); }
        }

        private T OnFiles<T>(Func<PatientBTRModel, T> work)
        {
            var patients = new PatientBTRModel();
            patients.SetConnectionPath(_practice.Path);
            Assert.Equal(StatusBtr.Success, patients.Open());
            try { return work(patients); }
            finally { patients.Close(); patients.Dispose(); }
        }

        /// <summary>
        /// The name and phone are written twice, in the record and in its index part. The updates
        /// below change both together.
        /// </summary>
        private static Client_M Patient(string nom, string prenom, string tel) => new Client_M
        {
            cli = new Cli_M { etCiv = new EtCivil_M { civil = "M.", nom = nom, prenom = prenom }, telPers = tel, DateNaissance = new DateTime(1975, 6, 30), IsSMS = 1, planTrait = 0x4E, enTrait = 0x4E, cabinet = 1 },
            cliIndx = new CliIndx_M { Patient = new EtCivEx_M { civil = "M.", nom = nom, prenom = prenom }, Payeur = new EtCivEx_M(), NumTel1 = tel }
        };

        private string Platform() => string.Join(" ", _platform.Rows.Select(p => $"{p.PatientIdExterne}:{p.Nom}:{p.Prenom}:{p.Telephone1}{(p.IsDeleted ? ":deleted" : "")}"));

        private string Files() => OnFiles(m =>
        {
            string all = "";
            object key = null;
            // The walk ends on the first non-success status or on a null key.
            while (m.NextIndexRecord(ref key) == StatusBtr.Success && key != null)
            {
                var c = (Client_M)m.GetCurrentBTRVRow();
                all += $"{c.cli.etCiv.numero}:{c.cliIndx.Patient.nom}:{c.cliIndx.Patient.prenom} ";
            }
            return all.Trim();
        });

        // ---- the job: the patient files and the platform's patients are kept alike, both ways ----

        [Fact]
        public void PatientsGoBothWaysAndASyncWithoutChangeMovesNothing()
        {
            OnFiles(m =>
            {
                foreach (var p in new[] { Patient("MARTIN", "Paul", "0601"), Patient("DUPONT", "Anne", "0602"), Patient("DURAND", "Luc", "0603") })
                {
                    object index = null;
                    Assert.True(m.InsertBTRVRow(p, ref index));
                }
                return 0;
            });
            // The file numbers the three patients 1, 2 and 3, and those numbers become the
            // external ids of the platform rows.
            Assert.Equal("down 3/3 up 0/0", Sync());
            Assert.Equal("1:MARTIN:Paul:0601 2:DUPONT:Anne:0602 3:DURAND:Luc:0603", Platform());
            Assert.Equal("down 0/0 up 0/0", Sync());

            // Changed at the practice: a phone number, a patient removed; on the platform: a first name, a new patient.
            OnFiles(m =>
            {
                var martin = (Client_M)m.GetBTRVRow(1u);
                martin.cli.telPers = martin.cliIndx.NumTel1 = "0611";
                Assert.True(m.UpdateBTRVRow(martin));
                return m.DeleteBTRVRow(2u);
            });
            _platform.Edit(_platform.Row(p => p.Nom == "DURAND").PatientId, p => p.Prenom = "Lucas");
            _platform.Add(new PatientDataContract { Nom = "LEROY", Prenom = "Anne", Telephone1 = "0604" });

            // Down are the phone change and the deletion. Up are the first-name change and the new
            // patient.
            Assert.Equal("down 2/2 up 2/2", Sync());
            // The patient deleted at the practice stays on the platform, flagged as deleted. The
            // new patient's row still has no external id, while the file has already given it
            // number 4.
            Assert.Equal("1:MARTIN:Paul:0611 2:DUPONT:Anne:0602:deleted 3:DURAND:Lucas:0603 :LEROY:Anne:0604", Platform());
            Assert.Equal("1:MARTIN:Paul 3:DURAND:Lucas 4:LEROY:Anne", Files());
            Assert.Equal("down 0/0 up 0/0", Sync());

            // Removed on the platform.
            _platform.Delete(_platform.Row(p => p.Nom == "LEROY").PatientId);
            // Deleting on the platform removes record 4 from the file.
            Assert.Equal("down 0/0 up 1/1", Sync());
            Assert.Equal("1:MARTIN:Paul 3:DURAND:Lucas", Files());
            Assert.Equal("down 0/0 up 0/0", Sync());
        }

        // ---- the rules: conflicts, records the platform already holds, the same fields on both sides ----

        [Fact]
        public void ThePracticeWinsAConflictAndAPlatformRecordDeletedEarlierIsRevived()
        {
            OnFiles(m =>
            {
                object index = null;
                Assert.True(m.InsertBTRVRow(Patient("MARTIN", "Paul", "0601"), ref index));
                index = null;
                return m.InsertBTRVRow(Patient("DUPONT", "Anne", "0602"), ref index);
            });
            // The platform still holds DUPONT, deleted there before this practice synchronised.
            int old = _platform.Add(new PatientDataContract { Nom = "DUPONT", Prenom = "A.", IsDeleted = true });
            // The platform row gets external id 2, the number the file gave the second patient.
            _platform.Edit(old, p => p.PatientIdExterne = "2");

            Assert.Equal("down 2/2 up 0/0", Sync());
            // The deleted row with that external id is reused and undeleted with the practice's
            // values, instead of a new row being added beside it. That is why it lists first.
            Assert.Equal("2:DUPONT:Anne:0602 1:MARTIN:Paul:0601", Platform());

            // Both sides change MARTIN before the next sync: the practice's record is taken whole.
            OnFiles(m =>
            {
                var martin = (Client_M)m.GetBTRVRow(1u);
                martin.cli.telPers = martin.cliIndx.NumTel1 = "0611";
                return m.UpdateBTRVRow(martin);
            });
            _platform.Edit(_platform.Row(p => p.Nom == "MARTIN").PatientId, p => p.Prenom = "Pierre");
            // The counts are not checked here, only the outcome below.
            Sync();
            // The practice's phone change wins on both sides, and the platform's first-name change
            // is lost.
            Assert.Equal("2:DUPONT:Anne:0602 1:MARTIN:Paul:0611", Platform());
            Assert.Equal("1:MARTIN:Paul 2:DUPONT:Anne", Files());
            Assert.Equal("down 0/0 up 0/0", Sync());

            // Both sides describe a patient by the same field values (the key aside: the practice's number, the platform's id).
            var onPlatform = _platform.Row(p => p.Nom == "MARTIN").CreateItemFieldDictionary();
            // GetBTRVRow loads record 1 as the current row, which CreateItemFieldDictionary then
            // reads.
            var onFiles = OnFiles(m => { m.GetBTRVRow(1u); return m.CreateItemFieldDictionary(typeof(PatientDataContract)); });
            Assert.Equal(onFiles.Where(f => f.Key != 1).Select(f => f.Key + "=" + f.Value.Value),
                         onPlatform.Where(f => f.Key != 1).Select(f => f.Key + "=" + f.Value.Value));
        }
    }
}
