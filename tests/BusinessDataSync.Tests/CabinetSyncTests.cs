/*
 * Synchronises the practice's settings with in-memory platforms through
 * CabinetInfoBasicSyncProvider, one kind of data per run. Practitioner 1 comes from the constant
 * files and the opening hours come from CABINET1.INI. The constructor writes the constant files
 * before every test. Monday() reduces the hours platform to the Monday row of each chair.
 */
using System;
using System.IO;
using System.Linq;
using Business.Data.Sync;
using InteropOW_C;
using JaSyncProviderServices;
using JaSyncProviderServices.Contract.Data;
using Microsoft.Synchronization;
using Xunit;
using static Tests.Shared.Structs;

namespace BusinessDataSync.Tests
{
    public class CabinetSyncTests : IDisposable
    {
        private readonly Practice _practice = new Practice();
        private readonly PraticienPlatform _praticiens = new PraticienPlatform();
        private readonly OpeningTimePlatform _hours = new OpeningTimePlatform();

        public CabinetSyncTests() { Constants(); }

        public void Dispose() => _practice.Dispose();

        /// <summary>The practice's constants as the practice software writes them: practitioner 1 in both files.</summary>
        private unsafe void Constants()
        {
            var w = new CONST_W();
            PRATICIEN* prat = (PRATICIEN*)w.ParamCabinet;
            InteropOWUtils_C.SetCharsFromString(prat[0].nom, 80, "Dr Lefèvre");
            InteropOWUtils_C.SetCharsFromString(prat[0].titres, 160, "Chirurgien-dentiste");
            InteropOWUtils_C.SetCharsFromString(prat[0].teleph, 32, "0381000000");
            File.WriteAllBytes(_practice["CONST_W.DAT"], Bytes(&w, sizeof(CONST_W)));
            var w2 = new CONST_W2();
            // Only entry 0 is filled in each file, so practitioner 1 is the only one with details
            // to send.
            CABIDENT* id = (CABIDENT*)w2.ParamCabinet;
            InteropOWUtils_C.SetCharsFromString(id[0].Nom, 80, "LEFÈVRE");
            InteropOWUtils_C.SetCharsFromString(id[0].Prenom, 80, "Claire");
            InteropOWUtils_C.SetCharsFromString(id[0].Email, 128, "dr@cab.fr");
            File.WriteAllBytes(_practice["CONST_W2.DAT"], Bytes(&w2, sizeof(CONST_W2)));
        }

        /// <summary>As CYVORIA's SyncCabinetConfigService runs it for practitioner 1 and one kind of settings.</summary>
        private string Sync(IBaseDataProvider platform, Type type)
        {
            SyncOperationStatistics s = new SyncOrchestrator
            {
                RemoteProvider = new CabinetInfoBasicSyncProvider(_practice.Path, 1, type),
                LocalProvider = new DataProviderServiceSyncProvider(platform),
                Direction = SyncDirectionOrder.UploadAndDownload
            }.Synchronize();
            // Both directions run in one pass, and each direction reports applied changes over
            // total changes.
            return $"down {s.DownloadChangesApplied}/{s.DownloadChangesTotal} up {s.UploadChangesApplied}/{s.UploadChangesTotal}";
        }

        private string Monday() => string.Join(" ", _hours.Rows.Where(o => o.JourSemaine == (short)DayOfWeek.Monday)
            .Select(o => $"{o.FauteuilId}:{o.OuvertureAM:HHmm}-{o.FermetureAM:HHmm},{o.OuverturePM:HHmm}-{o.FermeturePM:HHmm}"));

        // ---- the job: the practitioner (CONST files) and the agenda settings (CABINET1.INI) go to the platform ----

        [Fact]
        public void PractitionerAndOpeningHoursGoToThePlatformWhichCannotWriteThemBack()
        {
            Assert.Equal("down 1/1 up 0/0", Sync(_praticiens, typeof(PraticienDataContract)));
            PraticienDataContract prat = _praticiens.Rows.Single();
            // Name, title and phone come from CONST_W, and the email comes from CONST_W2.
            Assert.Equal(new object[] { 1, "Dr Lefèvre", "Chirurgien-dentiste", "0381000000", "dr@cab.fr" },
                         new object[] { prat.PraticienId, prat.Nom, prat.Titre, prat.Telephone, prat.Email });

            // There is one row per chair and weekday: the default settings have two chairs, so 2 ×
            // 7 = 14.
            Assert.Equal("down 14/14 up 0/0", Sync(_hours, typeof(OpeningTimeDataContract)));
            Assert.Equal("1:0800-1200,1400-1800 2:0800-1200,1400-1800", Monday());
            Assert.Equal("down 0/0 up 0/0", Sync(_hours, typeof(OpeningTimeDataContract)));

            // The practice changes its Monday: both chairs follow.
            File.WriteAllText(_practice["CABINET1.INI"], "[Agenda]\r\nNb fauteuil=2\r\nLundi=9h00, Ouvert, 12h00, 14h00, Ouvert, 19h00\r\n", Practice.Ansi);
            // Only the Monday rows change, one per chair, hence 2/2.
            Assert.Equal("down 2/2 up 0/0", Sync(_hours, typeof(OpeningTimeDataContract)));
            Assert.Equal("1:0900-1200,1400-1900 2:0900-1200,1400-1900", Monday());

            // A change made on the platform is refused by the settings files, each time.
            _praticiens.Edit(int.Parse(_praticiens.Rows.Single().PraticienExterneId), p => p.Telephone = "0381999999");
            // The change is sent up (total 1) but not applied (0). It stays pending, so the next
            // run offers it again with the same result.
            Assert.Equal("down 0/0 up 0/1", Sync(_praticiens, typeof(PraticienDataContract)));
            Assert.Equal("down 0/0 up 0/1", Sync(_praticiens, typeof(PraticienDataContract)));
        }
    }
}
