/*
 * Checks the interop classes over the record files: patients, the patient index, practice details,
 * the agenda log, remarks, SMS history, the constant files and agenda days. Further tests cover
 * sessions spanning two files and the text encoding. Each test works in a fresh DataFolder. Open
 * registers a file in _files before asserting that it opened, and Dispose closes and disposes
 * every registered file before the folder is deleted. Records are written by setting the file
 * object's current-record property and calling its index method with an insert op and the key.
 * Reads go "get by key, then read the property". Updates go "read, merge with UpdateExisting…,
 * write with an update op".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using InteropOW_C;
using Tests.Shared;
using Xunit;
using static Tests.Shared.Structs;

// The engine is process-wide (transactions, WBTRVSTOP closes every file): no test runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InteropOWC.Tests
{
    /// <summary>
    /// An empty data folder made by the engine stand-in's own tool (stubs/btrieve/mkbtrdata).
    /// </summary>
    public sealed class DataFolder : IDisposable
    {
        public string Path { get; }

        public DataFolder()
        {
            // A new GUID names each folder, so no two tests share files.
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "owc-" + Guid.NewGuid().ToString("N"));
            MkBtrData.Create(Path, 1);
        }

        public string this[string file] => System.IO.Path.Combine(Path, file);

        public void Dispose()
        {
            // An IOException during cleanup is ignored so that removing the folder cannot fail a
            // test. Other exception types are not caught.
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }

    public class InteropOWCTests : IDisposable
    {
        private readonly DataFolder _data = new DataFolder();
        private readonly List<InteropBtrBase_C> _files = new List<InteropBtrBase_C>();

        public void Dispose()
        {
            // The files are closed and disposed before the folder is removed. This includes files
            // registered but never opened successfully.
            foreach (var f in _files)
            {
                f.Close();
                f.Dispose();
            }
            _data.Dispose();
        }

        private T Open<T>(T file) where T : InteropBtrBase_C
        {
            // The file is added to the list before the open is asserted, so a file that fails to
            // open is still closed and disposed by Dispose.
            _files.Add(file);
            Assert.Equal(StatusBtr.B_NO_ERROR, file.Open(OpenModeBtr.Normal));
            return file;
        }

        private static Cli_M Patient(uint numero, string nom, string prenom = "Jean")
        {
            // numPerso uses "{0,6:######}": the custom digits add no leading zeros, and the width
            // right-aligns to six characters. So card 2 gives "     2", five spaces and the digit.
            return new Cli_M
            {
                etCiv = new EtCivil_M { numero = numero, civil = "M.", nom = nom, prenom = prenom },
                numPerso = string.Format("{0,6:######}", numero),
                telPers = "0102030405",
                DateNaissance = new DateTime(1975, 6, 30),
                IsSMS = 1,
                enTrait = (sbyte)'O',
                planTrait = (sbyte)'N',
                cabinet = 1,
                jwCheck = 4242
            };
        }

        private static CliIndx_M Index(uint numero, string nom)
        {
            return new CliIndx_M
            {
                Patient = new EtCivEx_M { numero = numero, civil = "M.", nom = nom, prenom = "Jean" },
                Payeur = new EtCivEx_M { numero = 0 },
                numPerso = string.Format("{0,6:######}", numero),
                NumTel1 = "0601020304",
                jwCheck = 4242
            };
        }

        private static StatusBtr Insert(InteropBtrClient_C cli, Cli_M row)
        {
            // The insert writes whatever record the file object holds at that moment. m_cliM must
            // therefore be set before IndexNumeroFiche is called with BINSERT and the card number
            // as key.
            cli.m_cliM = row;
            return cli.IndexNumeroFiche(OpBtr.BINSERT, row.etCiv.numero);
        }

        private static StatusBtr Insert(InteropBtrClieIndx_C idx, CliIndx_M row)
        {
            idx.CliIndx = row;
            return idx.IndexNumeroFiche(OpBtr.BINSERT, row.Patient.numero);
        }

        private static StatusBtr Insert(InteropBtrSms sms, uint fiche, ushort day, ushort hour, sbyte chair)
        {
            // Every row shares cabinet 1, state 2, a 30-minute duration, the send date and time,
            // and the phone. Only card, day, hour and chair vary, and these are the fields of the
            // full key used later.
            sms.smsInfo = new SMSClient_M
            {
                Fiche = fiche, CabinetId = 1, JourRDV = day, HeureRDV = hour, Fauteuil = chair, EtatSMS = 2,
                DureeRDV = 30, DateEnvoi = "14/03/2024", HeureEnvoi = "18:00", NumTel = "0611223344"
            };
            return sms.IndexSMS(OpBtr.BINSERT, fiche);
        }

        // ---- one test per job ----

        [Fact]
        public void AnyFileOpensCountsClosesAndRunsSessions()
        {
            // This file is registered by hand rather than through Open, because Open asserts a
            // successful open and this one must fail with BTR_FILE_NOT_EXISTS.
            var missing = new InteropBtrClient_C(_data["NOFILE.DAT"]);
            _files.Add(missing);
            Assert.Equal(StatusBtr.BTR_FILE_NOT_EXISTS, missing.Open());

            var cli = Open(new InteropBtrClient_C(_data["CLIENTS.DAT"]));
            Assert.Equal(0, cli.NumberOfRecords());
            Assert.Equal(StatusBtr.B_NO_ERROR, Insert(cli, Patient(1, "MARTIN")));

            Assert.Equal(StatusBtr.B_NO_ERROR, cli.BeginSession());
            Assert.Equal(StatusBtr.B_NO_ERROR, Insert(cli, Patient(2, "DUPONT")));
            Assert.Equal(StatusBtr.B_NO_ERROR, cli.EndSession());
            Assert.Equal(StatusBtr.B_NO_ERROR, cli.BeginSession());
            Assert.Equal(StatusBtr.B_NO_ERROR, Insert(cli, Patient(3, "DURAND")));
            Assert.Equal(StatusBtr.B_NO_ERROR, cli.AbortSession());
            // Card 1 was written outside any session and card 2 in a session that ended. Card 3
            // was rolled back by AbortSession, which leaves 2 records.
            Assert.Equal(2, cli.NumberOfRecords());

            Assert.Equal(StatusBtr.B_NO_ERROR, cli.Close());
            // The file is opened again under a lower-case name and still shows both records.
            var again = Open(new InteropBtrClient_C(_data["clients.dat"]));
            Assert.Equal(2, again.NumberOfRecords());
        }

        [Fact]
        public void PatientsAreFoundByCardNumberAndByName()
        {
            var cli = Open(new InteropBtrClient_C(_data["CLIENTS.DAT"]));
            // The next record number is 1 on an empty file, and 3 once cards 1 and 2 are stored.
            Assert.Equal(1u, cli.GetNextRecordNumber());
            Assert.Equal(StatusBtr.B_NO_ERROR, Insert(cli, Patient(1, "MARTIN")));
            Assert.Equal(StatusBtr.B_NO_ERROR, Insert(cli, Patient(2, "DUPONT", "Anne")));
            Assert.Equal(3u, cli.GetNextRecordNumber());

            Assert.Equal(StatusBtr.B_NO_ERROR, cli.IndexNumeroFiche(OpBtr.GetEqual, 2));
            Cli_M p = cli.m_cliM;
            Assert.Equal(new object[] { 2u, "M.", "DUPONT", "Anne", "     2", "0102030405" },
                         new object[] { p.etCiv.numero, p.etCiv.civil, p.etCiv.nom, p.etCiv.prenom, p.numPerso, p.telPers });
            Assert.Equal(new DateTime(1975, 6, 30), p.DateNaissance);
            // The numeric birth date field reads 750630 for 30 June 1975.
            Assert.Equal(750630u, p.dateNais);
            // A DateDevis that was never set reads back as null.
            Assert.Null(p.DateDevis);
            Assert.Equal(new object[] { (sbyte)1, (sbyte)'O', (sbyte)'N', (ushort)1, (ushort)4242 },
                         new object[] { p.IsSMS, p.enTrait, p.planTrait, p.cabinet, p.jwCheck });

            Assert.Equal(StatusBtr.B_NO_ERROR, cli.IndexNom(OpBtr.GetEqual, "MARTIN"));
            Assert.Equal(1u, cli.m_cliM.etCiv.numero);

            // Update as PatientBaseModel does it: read, merge, write.
            Assert.Equal(StatusBtr.B_NO_ERROR, cli.IndexNumeroFiche(OpBtr.GetEqual, 1));
            var change = new Cli_M { etCiv = new EtCivil_M { numero = 1 }, telPers = "0700000000", IsSMS = 1, DateDevis = new DateTime(2024, 2, 1) };
            // The change carries only a few fields. It is merged into the record just read by
            // GetEqual, and the write comes after it with upDate. The name MARTIN survives the
            // merge.
            Assert.True(cli.UpdateExistingCliM(change));
            Assert.Equal(StatusBtr.B_NO_ERROR, cli.IndexNumeroFiche(OpBtr.upDate, 1));
            Assert.Equal(StatusBtr.B_NO_ERROR, cli.IndexNumeroFiche(OpBtr.GetEqual, 1));
            Assert.Equal(new object[] { "MARTIN", "0700000000", new DateTime(2024, 2, 1) },
                         new object[] { cli.m_cliM.etCiv.nom, cli.m_cliM.telPers, cli.m_cliM.DateDevis });
            // Merging the same change a second time returns false.
            Assert.False(cli.UpdateExistingCliM(change));
        }

        [Fact]
        public void PatientIndexRecordsRoundTripAndMergeUpdates()
        {
            var idx = Open(new InteropBtrClieIndx_C(_data["CLIEINDX.DAT"]));
            CliIndx_M row = Index(5, "LEROY");
            row.Payeur = new EtCivEx_M { numero = 4, civil = "Mme", nom = "LEROY", prenom = "Claire" };
            row.numSS = "1750675123456"; row.adresse1 = "3 rue Haute"; row.codePost = "75001"; row.NumTel3 = "0145454545";
            Assert.Equal(StatusBtr.B_NO_ERROR, Insert(idx, row));
            // After card 5 is stored, the next record number is 6.
            Assert.Equal(6u, idx.GetNextRecordNumber());

            Assert.Equal(StatusBtr.B_NO_ERROR, idx.IndexNumeroFiche(OpBtr.GetEqual, 5));
            CliIndx_M r = idx.CliIndx;
            Assert.Equal(new object[] { 5u, "LEROY", "     5", 4u, "Claire", "1750675123456", "3 rue Haute", "75001", "0601020304", "0145454545", (ushort)4242 },
                         new object[] { r.Patient.numero, r.Patient.nom, r.numPerso, r.Payeur.numero, r.Payeur.prenom, r.numSS, r.adresse1, r.codePost, r.NumTel1, r.NumTel3, r.jwCheck });

            // A record built from a contract has no numPerso (Business.Data.Sync UpdatePatient): the stored one stays.
            var change = new CliIndx_M { Patient = new EtCivEx_M { numero = 5, nom = "LEROY-DUC" }, NumTel2 = "0699999999" };
            // The merge keeps the stored numPerso and NumTel1 and takes the new name and NumTel2,
            // as the read-back below shows.
            Assert.True(idx.UpdtaExistingCliIndx(change));
            Assert.Equal(StatusBtr.B_NO_ERROR, idx.IndexNumeroFiche(OpBtr.upDate, 5));
            Assert.Equal(StatusBtr.B_NO_ERROR, idx.IndexNumeroFiche(OpBtr.GetEqual, 5));
            Assert.Equal(new object[] { "LEROY-DUC", "     5", "0699999999", "0601020304" },
                         new object[] { idx.CliIndx.Patient.nom, idx.CliIndx.numPerso, idx.CliIndx.NumTel2, idx.CliIndx.NumTel1 });
        }

        [Fact]
        public void PracticeDetailsKeepTheTokens()
        {
            var cab = Open(new InteropBtrCabinetDetails(_data["CABDETAI.DAT"]));
            Assert.Equal(1, cab.GetNextCabinetDetailsId());
            // The token is 1504 characters long. The assertion after the read shows it comes back
            // whole.
            string token = new string('a', 1500) + ".sig";
            cab.CabDetails = new CabinetDetails_M { CabinetDetailsId = 1, CodeClient = "CAB0042", Datas = token, DatasR = "refresh-1" };
            Assert.Equal(StatusBtr.B_NO_ERROR, cab.IndexCabinetId(OpBtr.BINSERT, 1));
            // After id 1 is stored, the next practice details id is 2.
            Assert.Equal(2, cab.GetNextCabinetDetailsId());

            Assert.Equal(StatusBtr.B_NO_ERROR, cab.IndexCabinetId(OpBtr.GetEqual, 1));
            Assert.Equal(new[] { "CAB0042", token, "refresh-1" }, new[] { cab.CabDetails.CodeClient, cab.CabDetails.Datas, cab.CabDetails.DatasR });

            Assert.True(cab.UpdateExistingCabinetDetails(new CabinetDetails_M { CabinetDetailsId = 1, CodeClient = "CAB0042", Datas = "new-access", DatasR = "refresh-2", EmailCabinet = "", reserve = "" }));
            Assert.Equal(StatusBtr.B_NO_ERROR, cab.IndexCabinetId(OpBtr.Update, 1));
            Assert.Equal(StatusBtr.B_NO_ERROR, cab.IndexCabinetId(OpBtr.GetEqual, 1));
            Assert.Equal(new[] { "new-access", "refresh-2" }, new[] { cab.CabDetails.Datas, cab.CabDetails.DatasR });
        }

        [Fact]
        public void AgendaChangeLogIsFoundByLogDayAndByAppointmentDay()
        {
            var log = Open(new InteropBtrLogAgenda_C(_data["AGENLOG01.DAT"]));
            ushort logDay = InteropOWUtils_C.DateTimeToDay(new DateTime(2024, 3, 14));
            // The log day and the appointment day are six days apart, both as day numbers from
            // DateTimeToDay.
            ushort rdvDay = InteropOWUtils_C.DateTimeToDay(new DateTime(2024, 3, 20));
            var rdv = new RV_AGENDA_M { Hour = new DateTime(2024, 3, 20, 10, 30, 0), Duration = TimeSpan.FromMinutes(45), Fauteuil = 2, Fiche = 12, nom = "MARTIN", prenom = "Paul" };
            log.AgendaLog = new AGENDALOG_M { JourLog = logDay, HeureLog = "091500", TypeLog = (sbyte)AgendaActionType.Ajout, JourRDV = rdvDay, RDV = rdv };
            Assert.Equal(StatusBtr.B_NO_ERROR, log.IndexLog(OpBtr.BINSERT, logDay));
            // The second entry is logged one day later for an appointment a week later, so a
            // search on rdvDay by the RDV key can only match the first entry.
            log.AgendaLog = new AGENDALOG_M { JourLog = (ushort)(logDay + 1), HeureLog = "101500", TypeLog = (sbyte)AgendaActionType.Suppression, JourRDV = (ushort)(rdvDay + 7), RDV = rdv };
            Assert.Equal(StatusBtr.B_NO_ERROR, log.IndexLog(OpBtr.BINSERT, (ushort)(logDay + 1)));
            // The expected next record number equals the second log day.
            Assert.Equal((uint)(logDay + 1), log.GetNextRecordNumber());

            Assert.Equal(StatusBtr.B_NO_ERROR, log.IndexRDV(OpBtr.GetEqual, rdvDay));
            AGENDALOG_M l = log.AgendaLog;
            // The time is also held as Heure, with hours and minutes as hex digit pairs: 10:30
            // gives 0x1030. TypeLog 1 is the Ajout entry written first.
            Assert.Equal(new object[] { logDay, "091500", (sbyte)1, rdvDay, new DateTime(2024, 3, 20, 10, 30, 0), TimeSpan.FromMinutes(45), (ushort)0x1030, (sbyte)2, 12u, "MARTIN" },
                         new object[] { l.JourLog, l.HeureLog, l.TypeLog, l.JourRDV, l.RDV.Hour, l.RDV.Duration, l.RDV.Heure, l.RDV.Fauteuil, l.RDV.Fiche, l.RDV.nom });
            // From the entry just found, GetNext on the log index moves to the other entry, the
            // Suppression one.
            Assert.Equal(StatusBtr.B_NO_ERROR, log.IndexLog(OpBtr.GetNext, 0));
            Assert.Equal((sbyte)AgendaActionType.Suppression, log.AgendaLog.TypeLog);
        }

        [Fact]
        public void AgendaRemarksGrowAndShrinkWithTheirText()
        {
            var obs = Open(new InteropBtrObsAgenda_C(_data["AGENDOBS.DAT"]));
            uint n = obs.GetNextRecordNumber();
            // The first remark number on an empty file is 1, and it goes up to 2 after the insert.
            Assert.Equal(1u, n);
            obs.Observation = new OBSAGENDARDV_M { numero = n, longueur = 5, Remark = "Court" };
            Assert.Equal(StatusBtr.B_NO_ERROR, obs.IndexNumeroObs(OpBtr.BINSERT, n));
            Assert.Equal(2u, obs.GetNextRecordNumber());

            // "Contrôle annuel. " is 17 characters, so 400 repeats make 6800. That still fits in
            // the short longueur, and the row grows on update while the text reads back whole.
            string longText = string.Concat(Enumerable.Repeat("Contrôle annuel. ", 400));
            Assert.Equal(StatusBtr.B_NO_ERROR, obs.IndexNumeroObs(OpBtr.GetEqual, n));
            Assert.Equal("Court", obs.Observation.Remark);
            Assert.True(obs.UpdateExistingObservation(new OBSAGENDARDV_M { numero = n, longueur = (short)longText.Length, Remark = longText }));
            Assert.Equal(StatusBtr.B_NO_ERROR, obs.IndexNumeroObs(OpBtr.Update, n));
            Assert.Equal(StatusBtr.B_NO_ERROR, obs.IndexNumeroObs(OpBtr.GetEqual, n));
            Assert.Equal(longText, obs.Observation.Remark);
        }

        [Fact]
        public void SmsHistoryIsFoundByPatientDayAndFullKey()
        {
            var sms = Open(new InteropBtrSms(_data["SMSCLIEN.DAT"]));
            ushort day = InteropOWUtils_C.DateTimeToDay(new DateTime(2024, 3, 15));
            Assert.Equal(StatusBtr.B_NO_ERROR, Insert(sms, 12, day, 0x0930, 1));
            Assert.Equal(StatusBtr.B_NO_ERROR, Insert(sms, 12, (ushort)(day + 1), 0x1400, 2));
            Assert.Equal(StatusBtr.B_NO_ERROR, Insert(sms, 30, (ushort)(day + 2), 0x0800, 1));

            // The overload of IndexSMS is chosen by the key's type. A uint searches by card
            // number, a ushort by appointment day, and an SMSClientM_CLE by the full key.
            Assert.Equal(StatusBtr.B_NO_ERROR, sms.IndexSMS(OpBtr.GetEqual, 30u));
            // The send date is compared with its trailing NUL characters trimmed.
            Assert.Equal(new object[] { 30u, (ushort)(day + 2), (ushort)0x0800, (sbyte)2, (ushort)30, "0611223344", "14/03/2024" },
                         new object[] { sms.smsInfo.Fiche, sms.smsInfo.JourRDV, sms.smsInfo.HeureRDV, sms.smsInfo.EtatSMS, sms.smsInfo.DureeRDV, sms.smsInfo.NumTel, sms.smsInfo.DateEnvoi.TrimEnd('\0') });

            // Day plus one holds only the second row of card 12, at 0x1400.
            Assert.Equal(StatusBtr.B_NO_ERROR, sms.IndexSMS(OpBtr.GetEqual, (ushort)(day + 1)));
            Assert.Equal(new object[] { 12u, (ushort)0x1400 }, new object[] { sms.smsInfo.Fiche, sms.smsInfo.HeureRDV });

            var key = new SMSClientM_CLE { Fiche = 12, CabinetId = 1, JourRDV = day, HeureRDV = 0x0930, Fauteuil = 1 };
            Assert.Equal(StatusBtr.B_NO_ERROR, sms.IndexSMS(OpBtr.GetEqual, key));
            Assert.Equal(new object[] { 12u, day, "18:00" }, new object[] { sms.smsInfo.Fiche, sms.smsInfo.JourRDV, sms.smsInfo.HeureEnvoi });
            key.Fauteuil = 2;
            // The same key with chair 2 matches no row and returns B_KEY_VALUE_NOT_FOUND.
            Assert.Equal(StatusBtr.B_KEY_VALUE_NOT_FOUND, sms.IndexSMS(OpBtr.GetEqual, key));

            // Update of the state as SMSBaseModel does it.
            Assert.Equal(StatusBtr.B_NO_ERROR, sms.IndexSMS(OpBtr.GetEqual, 30u));
            // The full record is passed with state 3. The send date and time are copied from the
            // row just read, so only the state changes.
            Assert.True(sms.UpdateExistingSMS(new SMSClient_M { Fiche = 30, CabinetId = 1, JourRDV = (ushort)(day + 2), HeureRDV = 0x0800, Fauteuil = 1, EtatSMS = 3, DureeRDV = 30, DateEnvoi = sms.smsInfo.DateEnvoi, HeureEnvoi = sms.smsInfo.HeureEnvoi }));
            Assert.Equal(StatusBtr.B_NO_ERROR, sms.IndexSMS(OpBtr.Update, 30u));
            Assert.Equal(StatusBtr.B_NO_ERROR, sms.IndexSMS(OpBtr.GetEqual, 30u));
            Assert.Equal((sbyte)3, sms.smsInfo.EtatSMS);
        }

        /// <summary>
        /// The method is unsafe because the fixed buffers inside CONST_W and CONST_W2 are read and
        /// written through pointers.
        /// </summary>
        [Fact]
        public unsafe void ConstantFilesGiveThePracticeAndItsPractitioners()
        {
            // The zeroed files of a new data folder read as a practice with empty slots.
            var empty1 = new InteropConst(_data["CONST_W.DAT"]);
            Assert.True(empty1.ReadConstData());
            // A zeroed file reads as a practice with 8 slots, all with empty names.
            Assert.Equal(8, empty1.Const.ParamCabinet.Count);
            Assert.Equal("", empty1.Const.ParamCabinet[0].nom);

            var w = new CONST_W();
            // SetCharsFromString fills a fixed buffer of the given size, 80 characters for the
            // town and 10 for the postcode.
            InteropOWUtils_C.SetCharsFromString(w.ParamCommun.Ville, 80, "Besançon");
            InteropOWUtils_C.SetCharsFromString(w.ParamCommun.CodePostal, 10, "25000");
            // The fixed buffer ParamCabinet is read as an array of PRATICIEN, and prat[1] is its
            // second slot.
            PRATICIEN* prat = (PRATICIEN*)w.ParamCabinet;
            InteropOWUtils_C.SetCharsFromString(prat[1].nom, 80, "Dr Lefèvre");
            InteropOWUtils_C.SetCharsFromString(prat[1].teleph, 32, "0381000000");
            // The struct's sizeof(CONST_W) bytes replace the whole file, and the same is done
            // below for CONST_W2.
            File.WriteAllBytes(_data["CONST_W.DAT"], Bytes(&w, sizeof(CONST_W)));
            var w2 = new CONST_W2();
            InteropOWUtils_C.SetCharsFromString(w2.ParamCommun.Adresse, 80, "1 place du Marché");
            // In CONST_W2 each slot is a CABIDENT, and the name read back comes through its Ident
            // member.
            CABIDENT* id = (CABIDENT*)w2.ParamCabinet;
            InteropOWUtils_C.SetCharsFromString(id[1].Nom, 80, "LEFÈVRE");
            InteropOWUtils_C.SetCharsFromString(id[1].Email, 128, "dr@cab.fr");
            File.WriteAllBytes(_data["CONST_W2.DAT"], Bytes(&w2, sizeof(CONST_W2)));

            var c1 = new InteropConst(_data["CONST_W.DAT"]);
            Assert.True(c1.ReadConstData());
            Assert.Equal(new[] { "Besançon", "25000", "Dr Lefèvre", "0381000000" },
                         new[] { c1.Const.ParamCommun.Ville, c1.Const.ParamCommun.CodePostal, c1.Const.ParamCabinet[1].nom, c1.Const.ParamCabinet[1].teleph });
            var c2 = new InteropConst2(_data["CONST_W2.DAT"]);
            Assert.True(c2.ReadConstData());
            Assert.Equal(new[] { "1 place du Marché", "LEFÈVRE", "dr@cab.fr" },
                         new[] { c2.Const.ParamCommun.Adresse, c2.Const.ParamCabinet[1].Ident.Nom, c2.Const.ParamCabinet[1].Email });

            File.WriteAllBytes(_data["CONST_W2.DAT"], new byte[100]);
            // A 100-byte file reads as false, and so does a file that does not exist.
            Assert.False(new InteropConst2(_data["CONST_W2.DAT"]).ReadConstData());
            Assert.False(new InteropConst(_data["NOCONST.DAT"]).ReadConstData());
        }

        [Fact]
        public void AgendaDaysHoldTheirAppointments()
        {
            var agenda = Open(new InteropBtrAgenda_C(_data["AGENDA01.DAT"]));
            DateTime date = new DateTime(2024, 3, 18);
            ushort day = InteropOWUtils_C.DateTimeToDay(date);
            // Each appointment at hour h gets card h, name "P" followed by h, and remark number 7.
            Func<int, RV_AGENDA_M> rdv = h => new RV_AGENDA_M { Hour = date.AddHours(h), Duration = TimeSpan.FromMinutes(30), Fauteuil = 1, Fiche = (uint)h, nom = "P" + h, RemarkNumberInAGENDOBS = 7 };
            agenda.Day = new AGENDA_M { Jour = day, OpenAM = 0x0830, CloseAM = 0x1200, NbRDV = 2, RDV = new List<RV_AGENDA_M> { rdv(9), rdv(10) } };
            Assert.Equal(StatusBtr.B_NO_ERROR, agenda.IndexDay(OpBtr.Insert, day));

            Assert.Equal(StatusBtr.B_NO_ERROR, agenda.IndexDay(OpBtr.GetEqual, day));
            AGENDA_M d = agenda.Day;
            Assert.Equal(new object[] { day, date, (ushort)0x0830, (ushort)2, 2 }, new object[] { d.Jour, d.Date, d.OpenAM, d.NbRDV, d.RDV.Count });
            // 10:00 is held as Heure 0x1000, and the duration as Duree 30.
            Assert.Equal(new object[] { date.AddHours(10), TimeSpan.FromMinutes(30), (ushort)0x1000, (ushort)30, 10u, "P10", 7u },
                         new object[] { d.RDV[1].Hour, d.RDV[1].Duration, d.RDV[1].Heure, d.RDV[1].Duree, d.RDV[1].Fiche, d.RDV[1].nom, d.RDV[1].RemarkNumberInAGENDOBS });

            // Update as AgendaBaseModel.UpdateBTRVRow does it: read, merge, write; the row grows.
            var more = new AGENDA_M { Jour = day, OpenAM = 0x0830, CloseAM = 0x1200, NbRDV = 3, RDV = new List<RV_AGENDA_M> { rdv(9), rdv(10), rdv(11) } };
            // The merged list has three appointments, so the stored row gets longer.
            Assert.True(agenda.UpdateExistingDay(more));
            Assert.Equal(StatusBtr.B_NO_ERROR, agenda.IndexDay(OpBtr.Update, day));
            Assert.Equal(StatusBtr.B_NO_ERROR, agenda.IndexDay(OpBtr.GetEqual, day));
            Assert.Equal(new object[] { 3, date.AddHours(11) }, new object[] { agenda.Day.RDV.Count, agenda.Day.RDV[2].Hour });

            // A shorter list than NbRDV (Business.Data removes without lowering NbRDV) stores the list.
            agenda.Day.RDV.RemoveAt(0);
            Assert.Equal(StatusBtr.B_NO_ERROR, agenda.IndexDay(OpBtr.Update, day));
            Assert.Equal(StatusBtr.B_NO_ERROR, agenda.IndexDay(OpBtr.GetEqual, day));
            // NbRDV reads back as 2 and follows the list that was written, not the 3 it still held
            // before.
            Assert.Equal(new object[] { (ushort)2, "P10" }, new object[] { agenda.Day.NbRDV, agenda.Day.RDV[0].nom });

            Assert.Equal(StatusBtr.B_NO_ERROR, agenda.IndexDay(OpBtr.Delete, day));
            // A deleted day reads as InteropBtr_StsNoRecord, which differs from the
            // B_KEY_VALUE_NOT_FOUND the patient files return.
            Assert.Equal(StatusBtr.InteropBtr_StsNoRecord, agenda.IndexDay(OpBtr.GetEqual, day));
        }

        // ---- rules the jobs rest on ----

        [Fact]
        public void AnAbortedSessionLeavesBothPatientFilesUnchanged()
        {
            var cli = Open(new InteropBtrClient_C(_data["CLIENTS.DAT"]));
            var idx = Open(new InteropBtrClieIndx_C(_data["CLIEINDX.DAT"]));
            Assert.Equal(StatusBtr.B_NO_ERROR, Insert(cli, Patient(1, "MARTIN")));
            Assert.Equal(StatusBtr.B_NO_ERROR, Insert(idx, Index(1, "MARTIN")));

            // The session is opened on one file and covers both (PatientBTRModel).
            Assert.Equal(StatusBtr.B_NO_ERROR, idx.BeginSession());
            Assert.Equal(StatusBtr.B_NO_ERROR, Insert(cli, Patient(2, "DUPONT")));
            Assert.Equal(StatusBtr.B_NO_ERROR, Insert(idx, Index(2, "DUPONT")));
            Assert.Equal(StatusBtr.B_NO_ERROR, cli.IndexNumeroFiche(OpBtr.GetEqual, 1));
            Assert.True(cli.UpdateExistingCliM(new Cli_M { etCiv = new EtCivil_M { numero = 1, nom = "RENOMME" }, IsSMS = 1 }));
            Assert.Equal(StatusBtr.B_NO_ERROR, cli.IndexNumeroFiche(OpBtr.Update, 1));
            Assert.Equal(StatusBtr.B_NO_ERROR, idx.IndexNumeroFiche(OpBtr.GetEqual, 1));
            Assert.Equal(StatusBtr.B_NO_ERROR, idx.IndexNumeroFiche(OpBtr.Delete, 1));
            // The abort undoes all four changes made since BeginSession: both inserts of card 2,
            // the rename and the index delete.
            Assert.Equal(StatusBtr.B_NO_ERROR, idx.AbortSession());

            // Each file is back to its single record.
            Assert.Equal(new[] { 1, 1 }, new[] { cli.NumberOfRecords(), idx.NumberOfRecords() });
            Assert.Equal(StatusBtr.B_KEY_VALUE_NOT_FOUND, cli.IndexNumeroFiche(OpBtr.GetEqual, 2));
            Assert.Equal(StatusBtr.B_KEY_VALUE_NOT_FOUND, idx.IndexNumeroFiche(OpBtr.GetEqual, 2));
            Assert.Equal(StatusBtr.B_NO_ERROR, cli.IndexNumeroFiche(OpBtr.GetEqual, 1));
            Assert.Equal("MARTIN", cli.m_cliM.etCiv.nom);
            Assert.Equal(StatusBtr.B_NO_ERROR, idx.IndexNumeroFiche(OpBtr.GetEqual, 1));
            Assert.Equal("MARTIN", idx.CliIndx.Patient.nom);
        }

        [Fact]
        public void AccentedTextIsStoredAsWindows1252AndFoundByName()
        {
            var cli = Open(new InteropBtrClient_C(_data["CLIENTS.DAT"]));
            Assert.Equal(StatusBtr.B_NO_ERROR, Insert(cli, Patient(1, "HÉLÈNE", "Zoé")));
            // The two names differ only in their accents.
            Assert.Equal(StatusBtr.B_NO_ERROR, Insert(cli, Patient(2, "HELENE")));

            // The accented name finds card 1 and not HELENE, so the key keeps the accents.
            Assert.Equal(StatusBtr.B_NO_ERROR, cli.IndexNom(OpBtr.GetEqual, "HÉLÈNE"));
            Assert.Equal(new[] { "HÉLÈNE", "Zoé" }, new[] { cli.m_cliM.etCiv.nom, cli.m_cliM.etCiv.prenom });
            Assert.Equal(1u, cli.m_cliM.etCiv.numero);
            cli.Close();

            byte[] file = File.ReadAllBytes(_data["CLIENTS.DAT"]);
            // contains slides a window of s's length over the file one byte at a time and compares
            // each window with s.
            Func<byte[], bool> contains = s => Enumerable.Range(0, file.Length - s.Length).Any(i => file.Skip(i).Take(s.Length).SequenceEqual(s));
            // The name is found as Windows-1252 bytes followed by a NUL. The assertion after it
            // shows the UTF-8 form is absent.
            Assert.True(contains(Encoding.GetEncoding(1252).GetBytes("HÉLÈNE\0")));
            Assert.False(contains(Encoding.UTF8.GetBytes("HÉLÈNE")));
        }
    }
}
