using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using JsonModel;
using ManagerDAL.Helpers;
using ManagerDAL.Manager;
using Xunit;
using static ManagerDAL.Tests.Practice;

namespace ManagerDAL.Tests
{
    /// <summary>
    /// The booking site's settings and lists, its checks at start, and its other calls to the online
    /// servers.
    /// </summary>
    [Collection("practice")]
    public class StoreTests
    {
        private readonly Practice _p;

        public StoreTests(Practice practice)
        {
            _p = practice;
            // xUnit builds this class anew for each test, so Reset runs before every test on the
            // fixture that the whole "practice" collection shares.
            _p.Reset();
        }

        [Fact]
        public void BootChecksKeepABackupAndTellWhatTheMachineIs()
        {
            // A root.json written first gives RazJson something to move: after it the file is
            // found in the folder named Json plus "Old", and the store folder is left empty.
            File.WriteAllText(Path.Combine(_p.Json, "root.json"), "{}");
            Assert.True(DependManager.RazJson());
            Assert.True(File.Exists(Path.Combine(_p.Json + "Old", "root.json")));
            Assert.Empty(Directory.GetFiles(_p.Json));
            // Only the relay's "Action/" path answers, so an unknown path makes IsWebAcess return
            // false.
            Assert.True(DependManager.IsWebAcess(_p.Relay.BaseUrl + "Action/"));
            Assert.False(DependManager.IsWebAcess(_p.Relay.BaseUrl + "nothing/"));
        }

        [Fact]
        public void ThePracticesSettingsAreKeptInTheJsonStoreOverTheDiarysFiles()
        {
            Assert.Equal(Cabinet, CabinetManager.GetIdCabinet());
            // A practitioner without email or mobile phone still yields both fields, empty, which
            // is why the second entry ends in two spaces.
            Assert.Equal(new[] { "1 Dr Lefèvre dr@cab.example 0381000000", "2 Dr Roux  " },
                         PraticienManager.GetAllPraticiens().Select(p => p.id + " " + p.info.name + " " + p.info.email + " " + p.info.mobilePhone));
            Assert.Equal("Besançon", ConstHelper.GetVilleData());

            // Only the name, colour and country code are passed here, yet the address lines still
            // read back afterwards.
            Assert.True(CabinetManager.SaveInfoCabinet("Cabinet du Parc", new Olbwebsite { colour = "#00AAFF" }, "RE"));
            Info info = CabinetManager.GetInfoCabinetinJson();
            Assert.Equal(new[] { "Cabinet du Parc", "1 place du Marché", "25000 Besançon", "RE", "#00AAFF" },
                         new[] { info.name, info.address1, info.address2, info.countryCode, info.olbwebsite.colour });

            Assert.Equal(1, OptionsManager.GetOptions(1).IdFauteuil);
            Assert.Equal(1, PraticienManager.getNumberOfFauteuilbyPraticien(2));
            // Options are saved for practitioner 1 only, so practitioner 2 keeps chair 1.
            Assert.True(OptionsManager.SaveOptions(new OptionsRdv { IdPraticien = "1", IdFauteuil = 2 }));
            Assert.Equal(new[] { 2, 1 }, new[] { OptionsManager.GetOptions(1).IdFauteuil, OptionsManager.GetOptions(2).IdFauteuil }.Select(b => (int)b));

            // A window already begun moves to start Delta days from now.
            Assert.True(IntervalManager.SaveInterval(new Interval { NbrJour = 14, DateTimeStart = DateTime.Now.AddDays(-10), Delta = 1 }));
            Interval interval = IntervalManager.GetIntervalJson();
            // The start keeps its time of day, so only its Date is compared, while the end is
            // compared as it stands. With NbrJour 14 and Delta 1, the start is today + 1 and the
            // end is today + 14, not start + 14.
            Assert.Equal(new[] { DateTime.Today.AddDays(1), DateTime.Today.AddDays(14) }, new[] { interval.DateTimeStart.Date, interval.DateTimeEnd });

            // Without a list of its own, a practitioner's reasons are the diary's colours.
            List<Booking> reasons = BookingreasonsManager.getBookingreasons(1);
            // Sixteen entries, of which only the two named ones come from the diary's reasons.
            Assert.Equal(16, reasons.Count);
            Assert.Equal(new[] { "Rouge Urgence 30", "Bleu Détartrage 45" }, reasons.Where(b => b.NameActe != null).Select(b => b.ColorActe + " " + b.NameActe + " " + b.TimeActe));
            Assert.Equal(6, BookingreasonsManager.getBookingreasonsGeneral().Count);
        }

        [Fact]
        public void PatientsComeFromTheDiaryAndUnwantedOnesFromTheirList()
        {
            Patient martin = PatientManager.GetAllPatient().Single(p => p.Nom == "MARTIN");
            Assert.True(martin.EstRappelSMS);
            Assert.Equal("M.", martin.Civilite);
            // IfExist matches names in any case and gives 0 when no patient matches.
            Assert.Equal(martin.PatientId, PatientManager.IfExist("martin", "PAUL", null));
            Assert.Equal(0, PatientManager.IfExist("DURAND", "Marc", null));
            Assert.True(PatientManager.PatientIsSMS(martin.PatientId));

            var durand = new Patient { Nom = "DURAND", Prenom = "Marc" };
            Assert.True(PatientManagerNot.SetPatientNot(durand));
            // A copy with the same names is refused, so the list never holds the same person
            // twice.
            Assert.False(PatientManagerNot.SetPatientNot(new Patient(durand)));
            Assert.True(PatientManagerNot.IfExist("durand", "marc", null));
            Assert.True(PatientManagerNot.UpdatePatientNot(new Patient(durand) { Civilite = "M." }));
            Assert.Equal("M.", PatientManagerNot.GetPatientNot().Single().Civilite);
            // Deleting by the first object finds the entry even though its Civilite has since been
            // updated.
            Assert.True(PatientManagerNot.DeletePatientNot(durand));
            Assert.Empty(PatientManagerNot.GetPatientNot());

            var search = new PatientManagerNot();
            // GetAllPatient is asynchronous; the search reads only what it has loaded, hence the
            // Wait.
            search.GetAllPatient().Wait();
            Assert.Equal(new[] { "MARTIN Paul" }, search.GetClientByName("mar", out string message).Select(p => p.FullName));
        }

        [Fact]
        public void ImagesAreUploadedIntoThePracticesFolderOnTheFtpServer()
        {
            // The practice's name becomes the folder on the FTP server.
            CabinetManager.SaveInfoCabinet("Cabinet du Parc", new Olbwebsite());
            string image = Path.Combine(_p.Json, "logo.png");
            using (var bitmap = new Bitmap(300, 100))
                bitmap.Save(image, System.Drawing.Imaging.ImageFormat.Png);

            // The answer is the folder and file name joined with '/', one file per name given.
            Assert.Equal("Cabinet du Parc/Image1.png", ImageManager.sendImage("Image1.png", image).Result);
            Assert.Equal("Cabinet du Parc/Image2.png", ImageManager.sendImage("Image2.png", image).Result);

            Assert.Equal(File.ReadAllBytes(image), File.ReadAllBytes(Path.Combine(_p.FtpDir, "Cabinet du Parc", "Image1.png")));
            // A 300 × 100 image comes back at 200 × 200.
            Assert.Equal(new Size(200, 200), ImageManager.ReductionImage(image).Size);
        }

        [Fact]
        public void ActionsAreTracedOnTheRelayAndItsLicenceAnswerRefuses()
        {
            Assert.True(ActionManager.creerAction(Cabinet, "Connexion", "Ouverture du site"));
            Assert.Equal(new[] { "CAB42 Connexion Ouverture du site" },
                         _p.Relay.Actions.Select(a => a["idCabinet"] + " " + a["action"] + " " + a["description"]));
            // An empty action and description are refused.
            Assert.False(ActionManager.creerAction(Cabinet, "", ""));

            Assert.False(LicenceManager.IfLicenceIsValid("BUNNY-1"));
            // The refusal follows a request that did reach the relay.
            Assert.Contains("GET /licence/BUNNY-1", _p.Relay.Received.Select(r => r.Item1));
        }

        [Fact]
        public void PhoneNumbersAreWrittenInTheFrenchNationalForm()
        {
            // "+33" becomes a leading 0 and every separator is dropped.
            Assert.Equal("0612345678", Helper.formatNumber("+33 6 12 34 56 78"));
            Assert.Equal("0612345678", Helper.formatNumber("06.12.34.56.78"));
            // Other country codes are replaced by 0 too, and the digits after them are kept.
            Assert.Equal("0690123456", Helper.formatNumber("+590 690 12 34 56"));
            // Too few digits gives "0", no digits at all gives "", and null passes through.
            Assert.Equal("0", Helper.formatNumber("+33 1 23"));
            Assert.Equal("", Helper.formatNumber("pas un numéro"));
            Assert.Null(Helper.formatNumber(null));
        }
    }
}
