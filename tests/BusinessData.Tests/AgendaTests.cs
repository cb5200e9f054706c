/*
 * Tests the appointment book of a practice data folder. The fixture comes from Practice, whose
 * Monday and Rdv helpers are imported statically. AdvanceAgendaBaseModel inserts, moves, edits and
 * deletes appointments in day rows, with remarks kept in AGENDOBS.DAT and one line per change in
 * AGENLOG01.DAT. AppointementsModel.Add is the online booking path: it only succeeds inside a free
 * slot during opening hours. Each test opens the agenda through the fixture and closes and
 * disposes it in a finally block, so the file is closed before the next open or before the fixture
 * goes away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Business.Data.BTR;
using Business.Data.Helpers;
using InteropOW_C;
using Xunit;
using static BusinessData.Tests.Practice;

namespace BusinessData.Tests
{
    /// <summary>
    /// Each test gets its own Practice, and Dispose hands the cleanup to it.
    /// </summary>
    public class AgendaTests : IDisposable
    {
        private readonly Practice _practice = new Practice();

        public void Dispose() => _practice.Dispose();

        /// <summary>
        /// A day row is keyed by the day number that DateTimeToDay gives, and holds every
        /// appointment of that day.
        /// </summary>
        private static AGENDA_M Day(AdvanceAgendaBaseModel agenda, DateTime day) =>
            (AGENDA_M)agenda.GetBTRVRow(InteropOWUtils_C.DateTimeToDay(day));

        /// <summary>
        /// Renders each appointment as chair:HHmm:name, joined in the order RDV holds them, so one
        /// string assert checks both the content and the ordering.
        /// </summary>
        private static string Show(AGENDA_M day) =>
            string.Join(" ", day.RDV.Select(r => string.Format("{0}:{1:HHmm}:{2}", r.Fauteuil, (DateTime)r.Hour, r.nom)));

        // ---- the job: CYVORIA's sync and ManagerDAL's booking write the agenda through AdvanceAgendaBaseModel ----

        [Fact]
        public void AppointmentsAreAddedMovedAndDeletedWithTheirRemarksAndChangeLog()
        {
            // The log is read from the day the changes start (they may run past midnight).
            object key = InteropOWUtils_C.DateTimeToDay(DateTime.Now);
            // The opened agenda is closed and disposed in finally because the change log is opened
            // afterwards from the same folder.
            var agenda = _practice.Agenda();
            try
            {
                Assert.True(agenda.InsertAppointement(Rdv(Monday.AddHours(9), 30, 1, 12, "MARTIN", "Couronne 26")));
                Assert.True(agenda.InsertAppointement(Rdv(Monday.AddHours(10), 20, 2, 13, "DUPONT")));
                Assert.True(agenda.InsertAppointement(Rdv(Monday.AddHours(8.5), 15, 1, 14, "DURAND")));

                // Rows stay grouped by chair and sorted by hour; the remark comes back from AGENDOBS.DAT.
                AGENDA_M day = Day(agenda, Monday);
                // They were inserted as chair 1 at 9:00, chair 2 at 10:00 and chair 1 at 8:30, but
                // they come back grouped by chair and then sorted by hour.
                Assert.Equal("1:0830:DURAND 1:0900:MARTIN 2:1000:DUPONT", Show(day));
                RV_AGENDA_M martin = day.RDV[1];
                // MARTIN is the second entry after sorting. The hour is stored as 0x0900 for 9:00,
                // and the fiche 12 passed to Rdv comes back as Fiche.
                Assert.Equal(new object[] { "Couronne 26", (ushort)0x0900, (ushort)30, 12u, "0611223344", (ushort)3 },
                             new object[] { martin.Remark, martin.Heure, martin.Duree, martin.Fiche, martin.PhoneNumber, martin.Colors });

                // Moved to the next day with a new remark text.
                RV_AGENDA_M moved = Rdv(Monday.AddDays(1).AddHours(11), 30, 1, 12, "MARTIN", "Couronne 26 + 27");
                // UpdateAppointement receives the stored row and its replacement, so the move
                // takes MARTIN off Monday and puts him on Tuesday at 11:00.
                Assert.True(agenda.UpdateAppointement(martin, moved));
                // After the move, Monday holds DURAND and then DUPONT on chair 2, so RDV[1] here
                // is DUPONT.
                Assert.True(agenda.DeleteAppointement(Day(agenda, Monday).RDV[1]));

                Assert.Equal("1:0830:DURAND", Show(Day(agenda, Monday)));
                AGENDA_M tuesday = Day(agenda, Monday.AddDays(1));
                Assert.Equal("1:1100:MARTIN", Show(tuesday));
                // The moved appointment carries the new remark text, not the one stored on Monday.
                Assert.Equal("Couronne 26 + 27", tuesday.RDV[0].Remark);
            }
            finally
            {
                agenda.Close();
                agenda.Dispose();
            }

            // The change log holds one line per change, of the day it was made.
            var log = new AgendaLogBaseModel();
            // The log is a file of its own in the same folder, opened through its own model and a
            // path the fixture supplies.
            log.SetConnectionPath(_practice["AGENLOG01.DAT"]);
            Assert.Equal(StatusBtr.B_NO_ERROR, log.Open(OpenModeBtr.Normal));
            var lines = new List<AGENDALOG_M>();
            // The first row is read at the day key taken before the changes. Each next row comes
            // from NextIndexRecord, which also moves key forward, until a status other than
            // success ends the list.
            for (var line = (AGENDALOG_M)log.GetBTRVRow(key); line != null; line = log.NextIndexRecord(ref key) == StatusBtr.B_NO_ERROR ? (AGENDALOG_M)log.GetCurrentBTRVRow() : null)
                lines.Add(line);
            log.Close();
            // The sequence shows three inserts logged as type 1, the move as type 8 and the
            // deletion as type 4, in the order the calls were made.
            Assert.Equal(new[] { "1 MARTIN", "1 DUPONT", "1 DURAND", "8 MARTIN", "4 DUPONT" },
                         lines.Select(l => l.TypeLog + " " + l.RDV.nom));
            // A move line keeps both hours: the new one in RDV and the old one in RDVold.
            Assert.Equal(new DateTime(2030, 6, 4, 11, 0, 0), lines[3].RDV.Hour);
            Assert.Equal(new DateTime(2030, 6, 3, 9, 0, 0), lines[3].RDVold.Hour);
        }

        [Fact]
        public void OnlineBookingsMustFitInOneFreeSlotWhileUrgentEntriesMayShareAnHour()
        {
            var agenda = _practice.Agenda();
            try
            {
                Assert.True(agenda.InsertAppointement(Rdv(Monday.AddHours(9), 30, 1, 12, "MARTIN")));
            }
            finally { agenda.Close(); agenda.Dispose(); }

            // Books "LEROY" for a span given in hours after Monday midnight on one chair. Its
            // fifth argument, "web", becomes the remark, as the RDV[2] check below shows.
            Func<double, double, byte, bool> book = (from, to, chair) => AppointementsModel.Add(_practice.Path,
                new Slot { Starting = Monday.AddHours(from), Stoping = Monday.AddHours(to), Room = chair }, "LEROY", "Anne", "web", 5, 0, 1);
            Assert.False(book(8.75, 9.25, 1));   // overlaps MARTIN
            Assert.False(book(11.5, 14.5, 2));   // runs over the midday closing
            Assert.False(book(18, 18.5, 2));     // after closing
            Assert.True(book(8.75, 9.25, 2));    // the other chair is free
            Assert.True(book(9.5, 10, 1));       // right after MARTIN

            agenda = _practice.Agenda();
            try
            {
                // The same appointment twice is refused; an urgent entry (no duration) goes ahead of the one at its hour.
                Assert.False(agenda.InsertAppointement(Rdv(Monday.AddHours(9), 30, 1, 12, "MARTIN")));
                Assert.True(agenda.InsertAppointement(Rdv(Monday.AddHours(9), 0, 1, 15, "URGENT")));
                // Chair 1 runs URGENT, then MARTIN, then LEROY at 9:30. Chair 2 holds the LEROY
                // booking at 8:45 that was allowed because that chair was free.
                Assert.Equal("1:0900:URGENT 1:0900:MARTIN 1:0930:LEROY 2:0845:LEROY", Show(Day(agenda, Monday)));
                Assert.Equal("web", Day(agenda, Monday).RDV[2].Remark);
            }
            finally { agenda.Close(); agenda.Dispose(); }
        }

        [Fact]
        public void ARemarkEditedInPlaceIsRewritten()
        {
            var agenda = _practice.Agenda();
            try
            {
                Assert.True(agenda.InsertAppointement(Rdv(Monday.AddHours(9), 30, 1, 12, "MARTIN", "Couronne")));
                RV_AGENDA_M stored = Day(agenda, Monday).RDV[0];
                // Both reads take the same stored row. Only the edited copy gets the new remark
                // and colour, while stored keeps the values UpdateAppointement must find.
                RV_AGENDA_M edited = Day(agenda, Monday).RDV[0];
                edited.Remark = "Couronne, prévoir 45 min";
                edited.Colors = 9;
                Assert.True(agenda.UpdateAppointement(stored, edited));

                RV_AGENDA_M read = Day(agenda, Monday).RDV[0];
                // The edited remark keeps the remark number of the stored row, so the text is
                // rewritten in its existing AGENDOBS record rather than under a new number.
                Assert.Equal(new object[] { "Couronne, prévoir 45 min", stored.RemarkNumberInAGENDOBS, (ushort)9 },
                             new object[] { read.Remark, read.RemarkNumberInAGENDOBS, read.Colors });
            }
            finally { agenda.Close(); agenda.Dispose(); }
        }
    }
}
