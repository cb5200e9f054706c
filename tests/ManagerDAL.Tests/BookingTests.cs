/*
 * Drives the booking-site jobs end to end against the stubs of the Practice fixture. These are
 * publishing each practitioner's free slots and the reasons, purging slots, short addresses, and
 * pulling patients' bookings into the diary with their SMS, mails and history. Bookings reach the
 * portal stub through Book, which posts them as a patient would. A job is then run, and its
 * effects are read back from the portal stub, the diary, the SMS and mail captures and the saved
 * JSON. The fixture is shared by the whole collection and reset in the constructor, so each test
 * starts from the same practice.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using JsonModel;
using ManagerDAL.Helpers;
using ManagerDAL.Manager;
using Xunit;
using static ManagerDAL.Tests.Practice;

namespace ManagerDAL.Tests
{
    /// <summary>
    /// The booking site's jobs: publishing the free slots and the reasons, pulling the bookings into
    /// the diary.
    /// </summary>
    [Collection("practice")]
    public class BookingTests
    {
        private readonly Practice _p;

        public BookingTests(Practice practice)
        {
            _p = practice;
            // Every test rebuilds the practice's state, so no saved interval, reason or booking
            // leaks from one test into the next.
            _p.Reset();
        }

        private static Appointments Booking(string nom, string prenom, DateTime start, string reason = "1", string minutes = "00:30")
        {
            // The start goes out in the sortable "s" form, e.g. 2030-06-04T09:00:00, and the
            // duration as hh:mm. Provider 1 and reason "1" are used unless a reason is given.
            return new Appointments
            {
                provider = "1", reasonId = reason, start = start.ToString("s"), duration = minutes, comment = "en ligne",
                info = new AppointmentInfo { lastname = nom, firstname = prenom, dateofbirth = "1975-06-30", mobilenumber = "+33 6 12 34 56 78", emailaddress = nom.ToLower() + "@patient.example", title = "M." }
            };
        }

        /// <summary>
        /// A patient books on the portal (its public side).
        /// </summary>
        private void Book(params Appointments[] bookings)
        {
            foreach (var booking in bookings)
            {
                // Each booking is a separate POST of its JSON to the portal stub's book endpoint
                // for this practice. The response is closed before the next booking is sent.
                var request = System.Net.WebRequest.Create(_p.Portal.BaseUrl + "cyvelix/scheduling/v1/appointments/book/" + Cabinet);
                request.Method = "POST";
                using (var body = request.GetRequestStream())
                    new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(Appointments)).WriteObject(body, booking);
                request.GetResponse().Close();
            }
        }

        private static void Reasons()
        {
            // Two active general reasons and one inactive one. Only the active ones are published,
            // as the reasons test asserts with ids 1 and 2.
            Assert.True(BookingreasonsManager.SaveGeneraltoJson(new List<Booking>
            {
                new Booking { NameActe = "Détartrage", TimeActe = 45, ColorActe = "Bleu", Actif = true, dayMiddle = DayMiddle.JULIEMAILAPP },
                new Booking { NameActe = "Urgence", TimeActe = 30, ColorActe = "Rouge", Actif = true, dayMiddle = DayMiddle.JULIEMAILAPP },
                new Booking { NameActe = "Ancien motif", TimeActe = 30, ColorActe = "Vert", Actif = false }
            }));
        }

        // ---- the jobs ----

        [Fact]
        public void PublishingSendsEachPractitionersFreeSlotsWithinItsOpeningHours()
        {
            // Two days from Monday, with a Monday 9-11 opening saved for practitioner 1 only.
            IntervalManager.SaveInterval(new Interval { NbrJour = 2, DateTimeStart = Monday, DateTimeEnd = Monday.AddDays(1) });
            OpeningSlotManager.SaveOpeningSlot(new List<OpeningSlot> { new OpeningSlot { daysfWeek = DayOfWeek.Monday, ListOpening = new List<LapsSlot> { new LapsSlot { debut = 9, fin = 11 } } } }, 1);
            Reasons();
            // Practitioner 2 offers Urgence (reason 2 of the site) on Monday afternoons only.
            Assert.True(BookingreasonsManager.SavetoJson(new List<Booking> { new Booking { NameActe = "Urgence", TimeActe = 30, ColorActe = "Rouge", Actif = true, dayMiddle = DayMiddle.LundiApresMidi } }, 2));

            Assert.True(ManagerDAL.BootManager.CreateWebSiteExecute());

            var days = _p.Portal.Find(Cabinet).Days;
            Func<string, string> published = provider => string.Join(" ", days[provider].Values.SelectMany(d => HttpStubSlots(d)));
            // Practitioner 1 gets only its Monday opening. Practitioner 2, with no opening saved,
            // gets 8-12 and 14-18 on both days, and only the Monday afternoon slot carries reason
            // 2.
            Assert.Equal("2030-06-03 09:00:00-11:00:00", published("1"));
            Assert.Equal("2030-06-03 08:00:00-12:00:00 2030-06-03 14:00:00-18:00:00[2] 2030-06-04 08:00:00-12:00:00 2030-06-04 14:00:00-18:00:00", published("2"));
            // The saved root holds one date for practitioner 1 and two for practitioner 2.
            Assert.Equal(new[] { "1:1", "2:2" }, RootManager.GetRootWithSlot().providers.Select(p => p.id + ":" + p.dates.Count));
        }

        internal static IEnumerable<string> HttpStubSlots(object day)
        {
            // Renders each slot of a published day as "date start-end" followed by its reason ids
            // in brackets, e.g. 2030-06-03 14:00:00-18:00:00[2].
            return OnlineStubs.HttpStub.Items(OnlineStubs.HttpStub.Get(day, "slots"))
                .Select(s => OnlineStubs.HttpStub.Get(day, "date") + " " + OnlineStubs.HttpStub.Get(s, "start") + "-" + OnlineStubs.HttpStub.Get(s, "end")
                    + string.Concat(OnlineStubs.HttpStub.Items(OnlineStubs.HttpStub.Get(s, "reasonIds")).Select(r => "[" + r + "]")));
        }

        [Fact]
        public void APullPutsTheAcceptedBookingsInTheDiaryAndReportsEachRefusedOneAsFailed()
        {
            DateTime tuesday = Monday.AddDays(1);
            CabinetManager.SaveInfoCabinet("Cabinet du Parc", new Olbwebsite { logoURL = "http://127.0.0.1:18180/logo.png" });
            Reasons();
            // DURAND is marked as an unwanted patient, so his booking is refused.
            Assert.True(PatientManagerNot.SetPatientNot(new Patient { Nom = "DURAND", Prenom = "Marc" }));
            // Accepted bookings first: each refusal after them is its own.
            Book(Booking("Martin", "Paul", tuesday.AddHours(9), "2"), Booking("LEROY", "Anne", tuesday.AddHours(10)),
                 Booking("MARTIN", "Paul", new DateTime(2020, 1, 7, 10, 0, 0)), Booking("DURAND", "Marc", tuesday.AddHours(11)));

            // The pull takes the four pending bookings. The two upcoming ones enter the diary and
            // are reported synced. The 2020 one is refused with "Date antérieure" and DURAND's
            // with "Patient Indésirable", and the history keeps all four in booking order.
            AppointementManager.getandaddappointement(Cabinet);

            var practice = _p.Portal.Find(Cabinet);
            Assert.Empty(practice.Pending);
            Assert.Equal(new[] { "Martin", "LEROY" }, practice.Synced.Select(b => OnlineStubs.HttpStub.Get(OnlineStubs.HttpStub.Get(b, "info"), "lastname")));
            Assert.Equal(2, practice.Failed.Count);
            // The diary writes names in capitals, so "Martin" shows as MARTIN.
            Assert.Equal(new[] { "09:00 MARTIN Paul 2 1", "10:00 LEROY Anne 16 0" }, _p.Diary(1, tuesday));
            Assert.Equal(new[] { "", "", "Date antérieure", "Patient Indésirable" },
                         AppointementManager.GetHistoriqueAppointementAll().Select(h => h.info.additional_data));
            // Only the two accepted bookings send an SMS, each with its predefined type.
            Assert.Equal(new[] { "MARTIN RDV", "LEROY NEW" }, _p.Sms.Envois.Select(sms => Value(sms, "Nom") + " " + Value(sms, "TypePrédéfini")));
            Assert.DoesNotContain(Business.Data.Helpers.SmsModel.GetAllSmsHistorique(_p["SMSCLIEN.DAT"]), h => h.NomSansFiche == "DURAND");
            // Two confirmations and two cancellations, matching the two accepted and the two
            // refused bookings.
            var mails = _p.Mails();
            Assert.Equal(new[] { 2, 2 }, new[] { "Confirmation", "Annulation" }.Select(s => mails.Count(m => m.Contains("Subject: " + s + " Rendez-vous"))));
        }

        [Fact]
        public void TheBookingServiceRefusedItsLicenceLogsItAndPullsNothing()
        {
            Book(Booking("MARTIN", "Paul", Monday.AddDays(1).AddHours(9)));
            // Log files last written before this moment, less a second, are ignored, so an older
            // refusal cannot satisfy the wait.
            DateTime since = DateTime.Now.AddSeconds(-1);
            string logs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Cyvelix Software", "CyvelixRDV", "Log");

            // The service executable runs under mono from the fixture's bin folder, with its
            // output and error redirected.
            var service = Process.Start(new ProcessStartInfo("mono", "ServiceCyvelixRDV.exe")
            {
                WorkingDirectory = _p.Bin, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            });
            // Both streams are read and dropped so that a full pipe cannot stall the process.
            service.OutputDataReceived += (s, e) => { };
            service.ErrorDataReceived += (s, e) => { };
            service.BeginOutputReadLine();
            service.BeginErrorReadLine();
            try
            {
                // Waits for a ServiceCyvelixRDV log written since then that holds the licence
                // refusal for this practice.
                Until(() => Directory.Exists(logs) && Directory.GetFiles(logs, "ServiceCyvelixRDV_*.log").Any(f => File.GetLastWriteTime(f) >= since
                    && File.ReadAllText(f).Contains("Licence refusée pour le cabinet " + Cabinet)), "the refusal in the service's log");
            }
            finally
            {
                // The service is killed whether or not the wait succeeded. WaitForExit makes sure
                // it is gone before the assertions and the next test.
                service.Kill();
                service.WaitForExit();
            }

            // The licence was asked of the relay. After the refusal the booking stays pending, and
            // the portal never receives the pending bookings request.
            Assert.Contains("GET /licence/" + Cabinet, _p.Relay.Received.Select(r => r.Item1));
            Assert.Single(_p.Portal.Find(Cabinet).Pending);
            Assert.DoesNotContain(_p.Portal.Received, r => r.Item1.Contains("pending-by-practice"));
        }

        [Fact]
        public void TheBookingReasonsArePublishedForThePracticesSite()
        {
            Reasons();
            Book(Booking("MARTIN", "Paul", Monday.AddHours(9)));

            // Only the active reasons go out, with ids 1 and 2 and durations of 45 and 30 minutes,
            // through a PUT of the practice's scheduling configuration. The structure is saved to
            // Structure.json with organization id org-CAB42.
            Assert.True(ManagerDAL.BootManager.CreateReasonExecute());

            object reasons = _p.Portal.Find(Cabinet).Reasons;
            Assert.Equal(new[] { "1 Détartrage", "2 Urgence" }, OnlineStubs.HttpStub.Items(OnlineStubs.HttpStub.Get(reasons, "reasons"))
                .Select(r => OnlineStubs.HttpStub.Get(r, "externalId") + " " + OnlineStubs.HttpStub.Get(r, "displayText")));
            Assert.Equal(new object[] { 45, 30 }, OnlineStubs.HttpStub.Items(OnlineStubs.HttpStub.Get(reasons, "appointmentShapeRules"))
                .Select(r => OnlineStubs.HttpStub.Get(OnlineStubs.HttpStub.Get(r, "target"), "durationMinutes")));
            Assert.Contains("PUT /hcportal/v1/practices/CAB42/scheduling/configuration", _p.Portal.Received.Select(r => r.Item1));
            Assert.Equal("org-CAB42", StructureManager.getStructureJSON().organizationId);
            Assert.True(File.Exists(Path.Combine(_p.Json, "Structure.json")));
        }

        [Fact]
        public void PurgingRemovesTheListedPractitionersSlots()
        {
            IntervalManager.SaveInterval(new Interval { NbrJour = 1, DateTimeStart = Monday, DateTimeEnd = Monday });
            Assert.True(ManagerDAL.BootManager.CreateWebSiteExecute());

            // Purging practitioner 1 leaves only practitioner 2's days on the portal. A purge for
            // another practice id returns false.
            Assert.True(RequestHelper.PurgeTime(new Purge { id = CabinetManager.GetIdCabinet(), providers = new List<PurgeId> { new PurgeId { id = "1" } } }));

            Assert.Equal(new[] { "2" }, _p.Portal.Find(Cabinet).Days.Keys);
            Assert.False(RequestHelper.PurgeTime(new Purge { id = "CAB7", providers = new List<PurgeId>() }));
        }

        [Fact]
        public void TheShortAddressOfASiteBelongsToOnePractice()
        {
            // For its own practice, the site name becomes the path with spaces turned into
            // hyphens. For another practice there is no address.
            Assert.Equal("http://127.0.0.1:18180/Cabinet-du-Parc", RequestHelper.AddMiniUrl("org-CAB42", Cabinet, "Cabinet du Parc"));
            Assert.Null(RequestHelper.AddMiniUrl("org-CAB7", "CAB7", "Cabinet du Parc"));
        }

        // ---- the rules ----

        [Fact]
        public void AnUpdateSendsOnlyTheDaysThatChangedOrWentAway()
        {
            Func<string, string, Date> day = (date, end) => new Date(date, Date.TypeAllPatients, new List<JsonModel.Slot> { new JsonModel.Slot("08:00:00", end) });
            // The stored root has 3, 4 and 5 June for practitioner 1, each from 08:00 to 12:00.
            RootManager.SaveTestRootToJSON(new RootObject { id = Cabinet, providers = new List<Providers>
            {
                new Providers("1", null, new List<Date> { day("2030-06-03", "12:00:00"), day("2030-06-04", "12:00:00"), day("2030-06-05", "12:00:00") })
            } });
            new RootManager();

            var fresh = new List<Date> { day("2030-06-03", "12:00:00"), day("2030-06-04", "11:00:00"), day("2030-06-06", "12:00:00") };
            // CompareDate returns the list it was given and sends only the differences. 3 June is
            // unchanged and not sent, and 5 June went away and is sent with no slots. 4 June now
            // ends at 11:00, and 6 June is new.
            Assert.Same(fresh, RootManager.CompareDate(fresh, 0));

            Assert.Equal(new[] { "2030-06-05 ", "2030-06-04 08:00:00-11:00:00", "2030-06-06 08:00:00-12:00:00" }, _p.Portal.Received.Select(r =>
            {
                object sent = OnlineStubs.HttpStub.Items(OnlineStubs.HttpStub.Get(OnlineStubs.HttpStub.Items(OnlineStubs.HttpStub.Get(OnlineStubs.HttpStub.Serializer.DeserializeObject(r.Item2), "providers")).Single(), "dates")).Single();
                // Substring(11) drops the "yyyy-MM-dd " prefix, ten characters and a space, that
                // HttpStubSlots puts before each slot.
                return OnlineStubs.HttpStub.Get(sent, "date") + " " + string.Join(" ", HttpStubSlots(sent).Select(x => x.Substring(11)));
            }));
        }

        [Fact]
        public void UnknownPatientsAreRefusedWhenThePracticeAsksItAndAMailIsSentOncePerBooking()
        {
            DateTime start = Monday.AddDays(8).AddHours(11);
            // With IsNewPatient set, the practice refuses patients it does not know. LEROY's first
            // booking stays out of the diary and is logged as "Patient Inconnu".
            Assert.True(OptionsManager.SaveOptions(new OptionsRdv { IdPraticien = "0", IsNewPatient = true }));
            CabinetManager.SaveInfoCabinet("Cabinet du Parc", new Olbwebsite { logoURL = "http://127.0.0.1:18180/logo.png" });
            Book(Booking("LEROY", "Anne", start));
            AppointementManager.getandaddappointement(Cabinet);
            Assert.Empty(_p.Diary(1, start));

            Assert.True(OptionsManager.SaveOptions(new OptionsRdv { IdPraticien = "0", IsNewPatient = false }));
            // The same booking again is now accepted. Only the refused first booking produces a
            // cancellation mail.
            Book(Booking("LEROY", "Anne", start));
            Assert.True(AppointementManager.getandaddappointement(Cabinet));

            Assert.Equal(new[] { "11:00 LEROY Anne 0 0" }, _p.Diary(1, start));
            Assert.Equal(new[] { "Patient Inconnu", "" }, AppointementManager.GetHistoriqueAppointementAll().Select(h => h.info.additional_data));
            Assert.Equal(new[] { 1, 1 }, new[] { _p.Portal.Find(Cabinet).Failed.Count, _p.Portal.Find(Cabinet).Synced.Count });
            Assert.Single(_p.Mails(), m => m.Contains("Subject: Annulation Rendez-vous"));
        }

        [Fact]
        public void APullBeforeTheSitesReasonsAreSavedKeepsTheBuiltInReasons()
        {
            // No reasons were saved, and after the pull the built-in set of six general reasons is
            // still there.
            Book(Booking("LEROY", "Anne", Monday.AddDays(15).AddHours(15)));

            Assert.True(AppointementManager.getandaddappointement(Cabinet));

            Assert.Equal(6, BookingreasonsManager.getBookingreasonsGeneral().Count);
        }

        [Fact]
        public void PublishingReportsAFailureWhenThePortalCannotBeReached()
        {
            IntervalManager.SaveInterval(new Interval { NbrJour = 1, DateTimeStart = Monday, DateTimeEnd = Monday });
            string upload = UrlManager.UrlUploadConfigTime;
            // Nothing listens on port 1 of the loopback, so the upload fails and the job returns
            // false. The static URL is restored in finally so later tests reach the stub again.
            UrlManager.UrlUploadConfigTime = "http://127.0.0.1:1/cyvelix/scheduling/v1/slots/upload/";
            try
            {
                Assert.False(ManagerDAL.BootManager.CreateWebSiteExecute());
            }
            finally
            {
                UrlManager.UrlUploadConfigTime = upload;
            }
        }

        internal static string Value(XElement element, string name)
        {
            // Matches on the local name only, whatever namespace the element is in. First throws
            // when no such element exists.
            return element.Descendants().First(e => e.Name.LocalName == name).Value;
        }
    }
}
