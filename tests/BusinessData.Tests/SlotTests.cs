/*
 * Computes free slots as the opening hours in CABINET1.INI less the booked appointments of each
 * chair. It calls both AppointementsModel.AllOpenSlots and the agenda model's own AllOpenSlots.
 * Book inserts appointments through a freshly opened agenda and always closes it. Free formats
 * each slot as room, day and start, then end, so a whole result can be compared as one string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Business.Data.Helpers;
using Xunit;
using static BusinessData.Tests.Practice;

namespace BusinessData.Tests
{
    public class SlotTests : IDisposable
    {
        private readonly Practice _practice = new Practice();

        public void Dispose() => _practice.Dispose();

        private void Book(params InteropOW_C.RV_AGENDA_M[] rdvs)
        {
            var agenda = _practice.Agenda();
            try
            {
                foreach (var rdv in rdvs)
                    Assert.True(agenda.InsertAppointement(rdv));
            }
            finally { agenda.Close(); agenda.Dispose(); }
        }

        // As ManagerDAL's SlotManager asks for them: one practitioner, a range of days, one chair or all.
        private IEnumerable<string> Free(DateTime from, DateTime to, byte room = 0)
        {
            // Room 0 asks for every chair, and the 1 is the practitioner.
            List<Slot> slots = AppointementsModel.AllOpenSlots(_practice.Path, new Slot { Starting = from, Stoping = to }, 1, room);
            return slots?.Select(s => string.Format("{0}:{1:ddHHmm}-{2:HHmm}", s.Room, s.Starting, s.Stoping));
        }

        // ---- the job ----

        [Fact]
        public void FreeSlotsAreTheOpeningHoursLessTheAppointmentsOfEachChair()
        {
            Book(Rdv(Monday.AddHours(9), 30, 1, 12, "MARTIN"), Rdv(Monday.AddHours(10), 30, 1, 13, "DUPONT"),
                 Rdv(Monday.AddHours(8), 30, 2, 14, "DURAND"));
            // Traced on Monday, open 8-12 and 14-18. Chair 1 is busy 9:00-9:30 and 10:00-10:30, so
            // it keeps 8:00-9:00, 9:30-10:00, 10:30-12:00 and the afternoon. Chair 2 is busy
            // 8:00-8:30, so its morning starts at 8:30.
            Assert.Equal("1:030800-0900 1:030930-1000 1:031030-1200 1:031400-1800 2:030830-1200 2:031400-1800",
                         string.Join(" ", Free(Monday, Monday)));
            Assert.Equal("2:030830-1200 2:031400-1800", string.Join(" ", Free(Monday, Monday, 2)));
        }

        // ---- the rules ----

        [Fact]
        public void AMiddayAppointmentOpensThatAfternoonEarlierOnly()
        {
            Book(Rdv(Monday.AddHours(12.5), 30, 1, 12, "MARTIN"));
            // The 12:30-13:00 booking in the lunch break moves chair 1's afternoon start from
            // 14:00 to 13:00 on that day only. The next Monday has no booking, so it comes back
            // starting at 14:00, with room 0.
            Assert.Equal("1:030800-1200 1:031300-1800 0:100800-1200 0:101400-1800",
                         string.Join(" ", Free(Monday, Monday.AddDays(7), 1).Where(s => s.StartsWith("1:03") || s.StartsWith("0:10"))));
            // the other chairs keep their afternoon
            Assert.Contains("2:031400-1800", Free(Monday, Monday));
        }

        [Fact]
        public void HolidaysLeaveAndHalfDayExceptionsChangeTheOpeningHours()
        {
            // Dates are JJJAA: day of the year and year; 15430 is Monday 3 June 2030.
            _practice.Settings("Nb fauteuil=1\r\nLundi=8h00, Ouvert, 12h00, 14h00, Ouvert, 18h00\r\n" +
                               "Mardi=8h00, Fermé, 12h00, 14h00, Ouvert, 18h00\r\nMercredi=8h00, Ouvert, 12h00, 14h00, Fermé, 18h00\r\n" +
                               "Ferme PM cour=15430\r\nOuvre AM cour=15530\r\nOuvre PM suiv=15630\r\nFerme AM prec=15630\r\n" +
                               "Ferie cour=15730\r\nConge suiv=15830-15930\r\n");
            // Each key applies to the day it names. Monday loses its afternoon and Tuesday gains
            // its morning, while Wednesday trades its morning for an afternoon. Thursday (public
            // holiday) and Friday to Saturday (leave range) give nothing, and the next Monday is
            // back to its usual hours.
            Assert.Equal("0:030800-1200 0:040800-1200 0:041400-1800 0:051400-1800 0:100800-1200 0:101400-1800",
                         string.Join(" ", Free(Monday, Monday.AddDays(7))));
        }

        [Fact]
        public void OpeningTheAfternoonKeepsTheUsualMorning()
        {
            // Wednesday 5 June 2030 (15630) is usually open in the morning only.
            _practice.Settings("Nb fauteuil=1\r\nMercredi=8h00, Ouvert, 12h00, 14h00, Fermé, 18h00\r\nOuvre PM cour=15630\r\n");
            // Both halves come back: the 8:00-12:00 morning from the Mercredi line and the
            // 14:00-18:00 afternoon from the exception.
            Assert.Equal("0:050800-1200 0:051400-1800", string.Join(" ", Free(Monday.AddDays(2), Monday.AddDays(2))));
        }

        [Fact]
        public void SettingsEditedWhileTheAgendaIsOpenAreReloaded()
        {
            var agenda = _practice.Agenda();
            try
            {
                // With the default settings and no booking, Monday gives two slots.
                Assert.Equal(2, agenda.AllOpenSlots(Monday, Monday).Count);
                _practice.Settings("Nb fauteuil=1\r\nLundi=9h00, Ouvert, 12h00, 14h00, Fermé, 18h00\r\n");
                // The write time is forced to a value that differs from the first write's. The
                // next call on the same open agenda then returns only the new 9:00-12:00 morning.
                File.SetLastWriteTime(_practice["CABINET1.INI"], new DateTime(2030, 1, 1));
                Assert.Equal(new[] { "0:030900-1200" }, agenda.AllOpenSlots(Monday, Monday)
                    .Select(s => string.Format("{0}:{1:ddHHmm}-{2:HHmm}", s.Room, s.Starting, s.Stoping)));
            }
            finally { agenda.Close(); agenda.Dispose(); }
        }
    }
}
