/*
 * Checks the data models against a fresh practice folder: the SMS history file, the practice
 * details that hold tokens, the two constant files read together into practitioners, and the
 * agenda settings in CABINET1.INI. xUnit builds a new instance for each test, so every test gets
 * its own Practice through the field initializer, and Dispose deletes that folder afterwards.
 * Tests that need the constant files call Constants first, which writes them as raw struct bytes.
 * Tests that change the settings call Settings before they build the reader.
 */
using System;
using System.IO;
using System.Linq;
using Business.Data;
using Business.Data.BTR;
using Business.Data.Helpers;
using InteropOW_C;
using Xunit;
using static Tests.Shared.Structs;
using static BusinessData.Tests.Practice;

namespace BusinessData.Tests
{
    public class PracticeTests : IDisposable
    {
        private readonly Practice _practice = new Practice();

        public void Dispose() => _practice.Dispose();

        // ---- the jobs ----

        [Fact]
        public void SmsSentAreKeptInTheHistoryAndAllReadBack()
        {
            // As ManagerDAL's SmsManager writes and lists them (its paths join with a backslash).
            string file = _practice.Path + @"\SMSCLIEN.DAT";
            // The second argument ends up in CabinetId and the third in Fiche, as the read-back
            // below shows. Only the call with patient number 0 carries a name and a phone.
            Assert.True(SmsModel.HistoriserSMS(file, 1, 7, Monday.AddHours(14.5), Monday.AddDays(2)));
            Assert.True(SmsModel.HistoriserSMS(file, 1, 0, Monday.AddHours(9), Monday, "LEROY", "Anne", "0611223344"));
            Assert.True(SmsModel.HistoriserSMS(file, 2, 7, Monday.AddHours(10), Monday.AddDays(1)));

            // The records come back in the order of their appointment days (Monday, Tuesday,
            // Wednesday), which is not the order they were written in. The name field has a fixed
            // length and is padded with NULs, hence the TrimEnd.
            var all = SmsModel.GetAllSmsHistorique(file, 0);
            Assert.Equal(new[] { "0/1/9:00/LEROY/0611223344", "7/2/10:00//", "7/1/14:30//" },
                         all.Select(s => string.Format("{0}/{1}/{2:H:mm}/{3}/{4}", s.Fiche, s.CabinetId,
                             InteropOWUtils_C.HourToDateTime(s.HeureRDV, Monday), s.NomSansFiche.TrimEnd('\0'), s.NumTel)));
            // all[1] is the record written third, dated Monday plus one day. Its state and chair
            // are the values stored when the call passes none.
            Assert.Equal(new object[] { InteropOWUtils_C.DateTimeToDay(Monday.AddDays(1)), (sbyte)69, (sbyte)1 },
                         new object[] { all[1].JourRDV, all[1].EtatSMS, all[1].Fauteuil });
        }

        [Fact]
        public void AnSmsIsFoundByItsFullKeyAndAWalkStartsAtTheReferenceDay()
        {
            string file = _practice["SMSCLIEN.DAT"];
            // The reference day set below is Tuesday, so this record dated Monday falls before it
            // and the one dated Thursday falls after.
            Assert.True(SmsModel.HistoriserSMS(file, 1, 7, Monday.AddHours(14.5), Monday));
            Assert.True(SmsModel.HistoriserSMS(file, 1, 8, Monday.AddHours(9), Monday.AddDays(3)));

            using (var sms = new SMSBaseModel())
            {
                sms.SetConnectionPath(_practice.Path, Monday.AddDays(1));
                Assert.Equal(StatusBtr.Success, sms.Open());
                var key = new SmsKey { Fiche = 7, Cabinet = 1, FauteuilId = 1, Rdv = Monday.AddHours(14.5) };
                Assert.Equal(7u, ((SMSClient_M)sms.GetBTRVRow(key)).Fiche);
                // This key has the same patient, practice and chair but 14:00 instead of 14:30.
                // The lookup needs every part of the key to match and returns null otherwise.
                Assert.Null(sms.GetBTRVRow(new SmsKey { Fiche = 7, Cabinet = 1, FauteuilId = 1, Rdv = Monday.AddHours(14) }));
                SmsKey back = (SmsKey)(SMSClientM_CLE)key;
                Assert.Equal(new object[] { 7u, (ushort)1, (byte)1, Monday.AddHours(14.5) }, new object[] { back.Fiche, back.Cabinet, back.FauteuilId, back.Rdv });

                // A walk for the sync starts at the reference day: the SMS of Monday is skipped.
                object day = (ushort)0;
                // Day 0 counts as before the reference day, so the walk is moved forward. Its next
                // step lands on the Thursday record, not on the Monday one that was written first.
                Assert.True(sms.IsBeforeWanted(ref day));
                Assert.Equal(StatusBtr.Success, sms.NextIndexRecord(ref day));
                Assert.Equal(8u, ((SMSClient_M)sms.GetCurrentBTRVRow()).Fiche);
                // With no record left, the walk returns a non-success status and sets the key to
                // null, which is how a caller sees the end.
                Assert.NotEqual(StatusBtr.Success, sms.NextIndexRecord(ref day));
                Assert.Null(day);
                sms.Close();
            }
        }

        [Fact]
        public void PracticeDetailsKeepTheTokensOfThePractice()
        {
            // As Business.Data.Sync's AuthentificatioHelper stores and renews them.
            using (var details = new CabinetDetailsModel())
            {
                details.SetConnectionPath(_practice["CABDETAI.DAT"]);
                Assert.Equal(StatusBtr.Success, details.Open(OpenModeBtr.DefaultMode));
                // The id goes in as 0 and comes back as the id the file gives: 1 for the first
                // record.
                object id = 0;
                Assert.True(details.InsertBTRVRow(new CabinetDetails_M { CodeClient = "CAB0042", Datas = "access-1", DatasR = "refresh-1" }, ref id));
                Assert.Equal(1, id);

                // A null key starts the walk at the first record and returns that record's id for
                // the keyed read below.
                object cabinetId = null;
                Assert.Equal(StatusBtr.Success, details.NextIndexRecord(ref cabinetId));
                var row = (CabinetDetails_M)details.GetBTRVRow(cabinetId);
                Assert.Equal(new[] { "CAB0042", "access-1", "refresh-1" }, new[] { row.CodeClient, row.Datas, row.DatasR });
                row.Datas = "access-2";
                row.DatasR = "refresh-2";
                Assert.True(details.UpdateBTRVRow(row));
                details.Close();
                // Closing and reopening shows that the update reached the file and not only the
                // open model.
                Assert.Equal(StatusBtr.Success, details.Open(OpenModeBtr.DefaultMode));
                row = (CabinetDetails_M)details.GetBTRVRow(1);
                Assert.Equal(new[] { "access-2", "refresh-2" }, new[] { row.Datas, row.DatasR });
                details.Close();
            }
        }

        /// <summary>
        /// Builds CONST_W and CONST_W2 as byte images of their structs. ParamCabinet is a fixed
        /// buffer read as an array of PRATICIEN or CABIDENT entries, and each text field is written
        /// with its fixed size. Only entry 0 gets identity fields in the second file, so the second
        /// practitioner has a name in the first file only.
        /// </summary>
        private unsafe void Constants(bool withSecondFile = true)
        {
            var w = new CONST_W();
            PRATICIEN* prat = (PRATICIEN*)w.ParamCabinet;
            InteropOWUtils_C.SetCharsFromString(prat[0].nom, 80, "Dr Lefèvre");
            InteropOWUtils_C.SetCharsFromString(prat[0].titres, 160, "Chirurgien-dentiste");
            InteropOWUtils_C.SetCharsFromString(prat[0].teleph, 32, "0381000000");
            InteropOWUtils_C.SetCharsFromString(prat[1].nom, 80, "Dr Roux");
            File.WriteAllBytes(_practice["CONST_W.DAT"], Bytes(&w, sizeof(CONST_W)));
            var w2 = new CONST_W2();
            InteropOWUtils_C.SetCharsFromString(w2.ParamCommun.Adresse, 80, "1 place du Marché");
            InteropOWUtils_C.SetCharsFromString(w2.ParamCommun.CodePostal, 10, "25000");
            InteropOWUtils_C.SetCharsFromString(w2.ParamCommun.Ville, 80, "Besançon");
            CABIDENT* id = (CABIDENT*)w2.ParamCabinet;
            InteropOWUtils_C.SetCharsFromString(id[0].Nom, 80, "LEFÈVRE");
            InteropOWUtils_C.SetCharsFromString(id[0].Prenom, 80, "Claire");
            InteropOWUtils_C.SetCharsFromString(id[0].Email, 128, "dr@cab.fr");
            // With withSecondFile false, the second file gets 100 zero bytes, fewer than a
            // CONST_W2 holds, so it cannot be read as one.
            File.WriteAllBytes(_practice["CONST_W2.DAT"], withSecondFile ? Bytes(&w2, sizeof(CONST_W2)) : new byte[100]);
        }

        [Fact]
        public void PractitionersArePairedAcrossTheTwoConstantFiles()
        {
            // As CYVORIA's sync services list them.
            Constants();
            // Entries are paired by index: FullName and Email come from the CONST_W2 entry, while
            // name, phone and title come from the CONST_W entry with the same index.
            ConstHelper.GetConstData(_practice.Path, out Cabinet cab, out var prats);
            // The practice's Mail property carries the street address of the common parameters,
            // next to the postal code and the city.
            Assert.Equal(new[] { "1 place du Marché", "25000", "Besançon" }, new[] { cab.Mail, cab.ZipCode, cab.City });
            // Eight practitioners come back although only two were filled in. FullName is the
            // first name followed by the family name.
            Assert.Equal(8, prats.Count);
            Assert.Equal(new[] { "Dr Lefèvre", "Claire LEFÈVRE", "dr@cab.fr", "0381000000", "Chirurgien-dentiste" },
                         new[] { prats[0].CyvelixCabName, prats[0].FullName, prats[0].Email, prats[0].Phone, prats[0].Title });
            Assert.Equal(new[] { "Dr Roux", "" }, new[] { prats[1].CyvelixCabName, prats[1].FullName });

            // Without a readable second file: the names of the first, no practice address.
            Constants(withSecondFile: false);
            ConstHelper.GetConstData(_practice.Path, out cab, out prats);
            // When the second file cannot be read, no practice is returned at all. The
            // practitioners still get their names from CONST_W, with an empty FullName and a null
            // Email.
            Assert.Null(cab);
            Assert.Equal(new[] { "Dr Lefèvre", "", null }, new[] { prats[0].CyvelixCabName, prats[0].FullName, prats[0].Email });
        }

        [Fact]
        public void AgendaSettingsAreReadFromTheCabinetIni()
        {
            Constants();
            _practice.Settings("Nb fauteuil=3\r\nLundi=8h30, Ouvert, 12h15, 13h45, Fermé, 18h00\r\nBleu=Détartrage, 45\r\nRouge=Urgence, longue\r\n",
                               "[SMS]\r\nsmsconfig=1\r\n");
            var settings = new ProviderInfo(_practice["CABINET1.INI"], 1);
            Assert.True(settings.Update());

            Assert.Equal(3, settings.NumberOfRoom);
            Assert.Equal("Claire LEFÈVRE", settings.Provider.FullName);
            // The Monday morning, marked Ouvert, becomes the only open period (8:30 to 12:15). The
            // afternoon, marked Fermé, goes to ClosedHours instead.
            Assert.Equal(new[] { "0830-1215" }, settings.OpenHours[DayOfWeek.Monday].Select(s => s.Starting.ToString("HHmm") + "-" + s.Stoping.ToString("HHmm")));
            Assert.Equal(new[] { "1345-1800" }, settings.ClosedHours[DayOfWeek.Monday].Select(s => s.Starting.ToString("HHmm") + "-" + s.Stoping.ToString("HHmm")));
            Assert.Equal(new object[] { "Détartrage", 45 }, new object[] { settings.Actes["Bleu"].Description, settings.Actes["Bleu"].Duration });
            // The colour line whose duration is not a number is dropped outright, not reset to its
            // default. That leaves 15 entries out of the 16 present when nothing is set, as the
            // next test counts.
            Assert.False(settings.Actes.ContainsKey("Rouge"));
            Assert.Equal(15, settings.Actes.Count);
            // ManagerDAL reads its SMS flag from the same file.
            Assert.Equal("1", new IniFile(_practice["CABINET1.INI"]).GetStringValue("SMS", "smsconfig", "0"));
        }

        [Fact]
        public void MissingAgendaSettingsTakeTheirDefaults()
        {
            _practice.Settings("");
            var settings = new ProviderInfo(_practice.Path, 1);
            Assert.True(settings.Update());

            // The defaults, traced through the asserts: one chair, Saturday 7:00-12:00 and
            // 14:00-19:00, and Sunday with no open period but two closed ones. There are also 16
            // colours, each with a numbered description and 30 minutes, and no special closed
            // days. Update succeeds even though no constant files were written in this test.
            Assert.Equal(1, settings.NumberOfRoom);
            Assert.Equal(new[] { "0700-1200", "1400-1900" }, settings.OpenHours[DayOfWeek.Saturday].Select(s => s.Starting.ToString("HHmm") + "-" + s.Stoping.ToString("HHmm")));
            Assert.Empty(settings.OpenHours[DayOfWeek.Sunday]);
            Assert.Equal(2, settings.ClosedHours[DayOfWeek.Sunday].Count);
            Assert.Equal(16, settings.Actes.Count);
            Assert.Equal(new object[] { "Acte 16", 30 }, new object[] { settings.Actes["Blanc"].Description, settings.Actes["Blanc"].Duration });
            Assert.Empty(settings.SpecialDaysClosed);
            // With no [SMS] section, the flag reads as the default "0" that the caller passes.
            Assert.Equal("0", new IniFile(_practice["CABINET1.INI"]).GetStringValue("SMS", "smsconfig", "0"));
        }
    }
}
