/*
 * Runs the Sync Framework orchestrator between the practice's agenda and an in-memory
 * AppointementPlatform, then checks both stores. The agenda is wrapped in BTRBasicSyncProvider as
 * the remote side, and the platform is the local side. Download carries practice changes to the
 * platform, and Upload carries platform changes into the agenda files. Each sync opens a fresh
 * agenda and closes it. Platform and Files reduce each side to one comparable string, and Remarks
 * counts the remark rows kept beside the agenda.
 */
using System;
using System.Linq;
using Business.Data.BTR;
using Business.Data.Sync;
using InteropOW_C;
using JaSyncProviderServices.Contract.Data;
using Microsoft.Synchronization;
using Xunit;
using static BusinessDataSync.Tests.Practice;

namespace BusinessDataSync.Tests
{
    public class AgendaSyncTests : IDisposable
    {
        private readonly Practice _practice = new Practice();
        private readonly AppointementPlatform _platform = new AppointementPlatform();

        public void Dispose() => _practice.Dispose();

        /// <summary>Agenda of practitioner 1 from a week before the Monday of the tests, as CYVORIA's SyncRDVService opens it.</summary>
        private AdvanceAgendaBaseModel Agenda()
        {
            var agenda = new AdvanceAgendaBaseModel();
            // The third argument starts the window. Appointments before Monday minus seven days
            // are not synchronised, which is why the one placed ten days back is never pushed.
            agenda.SetConnectionPath(_practice.Path, 1, Monday.AddDays(-7));
            Assert.Equal(StatusBtr.Ok, agenda.Open(OpenModeBtr.Normal));
            return agenda;
        }

        private T OnAgenda<T>(Func<AdvanceAgendaBaseModel, T> work)
        {
            var agenda = Agenda();
            try { return work(agenda); }
            finally { agenda.Close(); agenda.Dispose(); }
        }

        private string Sync(SyncDirectionOrder direction)
        {
            return OnAgenda(agenda =>
            {
                SyncOperationStatistics s = new SyncOrchestrator
                {
                    RemoteProvider = new BTRBasicSyncProvider(agenda, typeof(Appointement)),
                    LocalProvider = new DataProviderServiceSyncProvider(_platform),
                    Direction = direction
                }.Synchronize();
                return $"down {s.DownloadChangesApplied}/{s.DownloadChangesTotal} up {s.UploadChangesApplied}/{s.UploadChangesTotal}";
            });
        }

        private static RV_AGENDA_M Rdv(DateTime start, int minutes, sbyte chair, uint fiche, string nom, string remark = null) => new RV_AGENDA_M
        {
            Hour = start, Duration = TimeSpan.FromMinutes(minutes), Fauteuil = chair, Fiche = fiche,
            nom = nom, prenom = "Jean", Remark = remark, PhoneNumber = "0611223344", Colors = 3
        };

        /// <summary>
        /// Deleted platform rows are kept in the store but left out here.
        /// </summary>
        private string Platform() => string.Join(" ", _platform.Rows.Where(a => !a.IsDeleted).Select(a => $"{a.FauteuilId}:{a.DateRv:ddHHmm}-{a.EndRv:HHmm}:{a.Nom}:{a.Observation}"));

        /// <summary>
        /// Reads one day record for each day of the test week by its day key, and skips days with
        /// no record (null). Duree is printed as the stored duration in minutes, not as an end
        /// time: a 9:00-9:30 booking shows as 30.
        /// </summary>
        private string Files() => OnAgenda(agenda => string.Join(" ", Enumerable.Range(0, 7).Select(d => agenda.GetBTRVRow(InteropOWUtils_C.DateTimeToDay(Monday.AddDays(d))) as AGENDA_M)
            .Where(day => day != null).SelectMany(day => day.RDV).Select(r => $"{r.Fauteuil}:{(DateTime)r.Hour:ddHHmm}-{r.Duree}:{r.nom}:{r.Remark}")));

        private int Remarks()
        {
            var obs = new ObservationAgendaBaseModel();
            obs.SetConnectionPath(_practice["AGENDOBS.DAT"]);
            Assert.Equal(StatusBtr.Ok, obs.Open(OpenModeBtr.Normal));
            try { return obs.NumberOfRecords; }
            finally { obs.Close(); }
        }

        // ---- the job: a practitioner's agenda is pushed to the platform (Download, as CYVORIA asks) ----

        [Fact]
        public void TheAgendaIsPushedToThePlatformAndASyncWithoutChangeMovesNothing()
        {
            OnAgenda(a => a.InsertAppointement(Rdv(Monday.AddHours(9), 30, 1, 12, "MARTIN", "Couronne"))
                       && a.InsertAppointement(Rdv(Monday.AddHours(10), 20, 2, 13, "DUPONT"))
                       && a.InsertAppointement(Rdv(Monday.AddDays(-10).AddHours(10), 20, 2, 14, "ANCIEN")));
            Assert.Equal("down 2/2 up 0/0", Sync(SyncDirectionOrder.Download));
            Assert.Equal("1:030900-0930:MARTIN:Couronne 2:031000-1020:DUPONT:", Platform());
            Assert.Equal("down 0/0 up 0/0", Sync(SyncDirectionOrder.Download));

            // Moved (a new key: the old one goes) and deleted at the practice.
            OnAgenda(a =>
            {
                // The day record is read again before the delete, because the update has changed
                // its list of appointments.
                var day = (AGENDA_M)a.GetBTRVRow(InteropOWUtils_C.DateTimeToDay(Monday));
                return a.UpdateAppointement(day.RDV[1], Rdv(Monday.AddHours(11), 20, 2, 13, "DUPONT"))
                    && a.DeleteAppointement(((AGENDA_M)a.GetBTRVRow(InteropOWUtils_C.DateTimeToDay(Monday))).RDV[0]);
            });
            // There are three changes. The move counts as removing the old key and inserting the
            // new one, and the deletion is the third.
            Assert.Equal("down 3/3 up 0/0", Sync(SyncDirectionOrder.Download));
            Assert.Equal("2:031100-1120:DUPONT:", Platform());
            Assert.Equal("down 0/0 up 0/0", Sync(SyncDirectionOrder.Download));
        }

        [Fact]
        public void AnAppointmentOfAPatientNumberedAbove65535IsPushedToThePlatform()
        {
            OnAgenda(a => a.InsertAppointement(Rdv(Monday.AddHours(9), 30, 1, 70000, "MARTIN")));
            Assert.Equal("down 1/1 up 0/0", Sync(SyncDirectionOrder.Download));
            // A patient number above the 16-bit range reaches the platform unchanged.
            Assert.Equal(70000, _platform.Rows.Single().PatientId);
        }

        // ---- the job: the agenda takes the platform's appointments in (Upload) with their remark rows ----

        [Fact]
        public void PlatformAppointmentsAreInsertedUpdatedAndDeletedWithTheirRemarkRow()
        {
            int id = _platform.Add(new Appointement
            {
                PraticienId = 1, FauteuilId = 1, PatientId = 20, Nom = "LEROY", Prenom = "Anne", Telephone = "0605",
                DateRv = Monday.AddDays(1).AddHours(9), EndRv = Monday.AddDays(1).AddHours(9.5), Observation = "web", ColorCode = 3
            });
            // The platform's half-hour appointment is written into the agenda with a 30-minute
            // duration, plus one remark row for its observation.
            Assert.Equal("down 0/0 up 1/1", Sync(SyncDirectionOrder.Upload));
            Assert.Equal("1:040900-30:LEROY:web", Files());
            Assert.Equal(1, Remarks());

            _platform.Edit(id, a => a.Observation = "web, 1re visite");
            Assert.Equal("down 0/0 up 1/1", Sync(SyncDirectionOrder.Upload));
            Assert.Equal("1:040900-30:LEROY:web, 1re visite", Files());
            // An edited observation updates the existing remark row instead of adding another.
            Assert.Equal(1, Remarks());
            Assert.Equal("down 0/0 up 0/0", Sync(SyncDirectionOrder.Upload));

            _platform.Delete(id);
            Assert.Equal("down 0/0 up 1/1", Sync(SyncDirectionOrder.Upload));
            Assert.Equal("", Files());
            // Deleting the appointment also removes its remark row.
            Assert.Equal(0, Remarks());
        }

        // ---- the rules: an occupied hour, a change whose history line cannot be written ----

        [Fact]
        public void ABookingOnAnOccupiedHourIsKeptAsAnUrgentEntry()
        {
            OnAgenda(a => a.InsertAppointement(Rdv(Monday.AddHours(9), 30, 1, 12, "MARTIN")));
            _platform.Add(new Appointement
            {
                PraticienId = 1, FauteuilId = 1, PatientId = 20, Nom = "LEROY", Prenom = "Anne",
                DateRv = Monday.AddHours(9), EndRv = Monday.AddHours(9.5), ColorCode = 3
            });
            Assert.Equal("down 0/0 up 1/1", Sync(SyncDirectionOrder.Upload));
            // The incoming appointment on a chair and hour already taken is stored with duration 0
            // and listed before the existing one. The next sync does not send it again.
            Assert.Equal("1:030900-0:LEROY: 1:030900-30:MARTIN:", Files());
            Assert.Equal("down 0/0 up 0/0", Sync(SyncDirectionOrder.Upload));
        }

        [Fact]
        public void AnAppointmentWhoseHistoryLineCannotBeWrittenIsRolledBack()
        {
            // The program folder is declared but holds no JWVer.dll, which the history line reads the version from.
            Registry("prg", _practice.Path);
            try
            {
                Assert.False(OnAgenda(a => a.InsertAppointement(Rdv(Monday.AddHours(9), 30, 1, 12, "MARTIN"))));
                // The failed insert leaves no appointment in the files.
                Assert.Equal("", Files());
            }
            finally { Registry("prg", null); }
            Assert.True(OnAgenda(a => a.InsertAppointement(Rdv(Monday.AddHours(9), 30, 1, 12, "MARTIN"))));
            Assert.Equal("1:030900-30:MARTIN:", Files());
        }
    }
}
