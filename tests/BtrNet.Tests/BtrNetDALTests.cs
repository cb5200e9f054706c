/*
 * Runs BtrNetDAL's repositories and file tools against a fresh data folder for each test. xUnit
 * builds a new instance per test, so the constructor initializes the manager on the folder from
 * DataFolder.Create and Dispose deletes that folder afterwards. Tests write records either through
 * the repositories or directly: Insert puts structs into a Btrieve file, and WriteConst lays
 * marshalled records at fixed offsets in the two const files. The tests then read back through the
 * repositories and, where the stored layout matters, through BtrNetManager's raw record access.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using BtrNetDAL;
using BtrNetDAL.BtrNetException;
using BtrNetLib;
using BtrNetLib.Btrieve;
using BtrNetLib.Interop;
using BtrNetModel.EntitiesV3;
using Xunit;
using static BtrNetLib.Interop.InteropBtrieve;

namespace BtrNet.Tests
{
    /// <summary>BtrNetDAL: the repositories and file tools on a data folder made by mkbtrdata.</summary>
    public class BtrNetDALTests : IDisposable
    {
        /// <summary>
        /// A folder of its own per test instance. Dispose removes it recursively, including files a
        /// test creates in it, such as Clieindx2.dat.
        /// </summary>
        private readonly string dir = DataFolder.Create();

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// If Initialize fails on this test's folder, the test fails here, before its body touches
        /// any repository.
        /// </summary>
        public BtrNetDALTests()
        {
            Assert.True(BtrNetDALManager.Initialize(dir));
            Assert.True(BtrNetDALManager.IsInit);
        }

        /// <summary>
        /// Gets a struct's raw record bytes by writing it into unmanaged memory of its marshalled
        /// size with InteropBtrieve.StructureToPtr and copying that block out. The array's length
        /// is Marshal.SizeOf, so the offsets used in WriteConst must leave room for it.
        /// </summary>
        private static byte[] Bytes(object record)
        {
            var n = Marshal.SizeOf(record.GetType());
            var p = Marshal.AllocHGlobal(n);
            InteropBtrieve.StructureToPtr(record, p);
            var b = new byte[n];
            Marshal.Copy(p, b, 0, n);
            Marshal.FreeHGlobal(p);
            return b;
        }

        /// <summary>CONST_W.DAT and CONST_W2.DAT of a practice with two practitioners.</summary>
        private void WriteConst()
        {
            // A 5632-byte CONST_W.DAT image. The shared block (two practices, client code, town)
            // sits at offset 0, and one constWCabinet per practitioner follows every 640 bytes
            // from 512, so the second practitioner starts at 1152.
            var w = new byte[5632];
            Bytes(new CabinetCommunV3 { NombreCabinets = 2, CodeClient = "C042", Ville = "Annecy-le-Vieux" }.ConversionNetToBtr<CabinetCommunV3, constWCommun>()).CopyTo(w, 0);
            Bytes(new PratWV3 { Nom = "Dr Paul Morel" }.ConversionNetToBtr<PratWV3, constWCabinet>()).CopyTo(w, 512);
            Bytes(new PratWV3 { Nom = "Dr Hélène Morel" }.ConversionNetToBtr<PratWV3, constWCabinet>()).CopyTo(w, 512 + 640);
            File.WriteAllBytes(BtrNetDALManager.FILE_CONST_DAT, w);
            // CONST_W2.DAT is built the same way with 8192 bytes and records every 960 bytes from
            // 512. The emails are in the same order as the names in CONST_W.DAT, which
            // PracticeConfigIsReadFromTheConstFiles relies on when it pairs them.
            var w2 = new byte[8192];
            Bytes(new PratW2V3 { Email = "p@lac.fr" }.ConversionNetToBtr<PratW2V3, constW2Cabinet>()).CopyTo(w2, 512);
            Bytes(new PratW2V3 { Email = "h@lac.fr" }.ConversionNetToBtr<PratW2V3, constW2Cabinet>()).CopyTo(w2, 512 + 960);
            File.WriteAllBytes(BtrNetDALManager.FILE_CONST2_DAT, w2);
        }

        /// <summary>
        /// Writes records straight into an existing file, bypassing the repositories. Open must
        /// return 0, and each record is inserted on key 0 with its marshalled size as the data
        /// length. A foreach variable can't be passed by ref, hence the copy into x.
        /// </summary>
        private static void Insert<T>(string file, params T[] records) where T : struct
        {
            var f = new BtrFileBase<T>(file);
            Assert.Equal(0, f.Open());
            foreach (var r in records)
            {
                var x = r;
                Assert.Equal(BtrErrorEnum.Ok, f.Index(BtrOperationEnum.Insert, 0, Marshal.SizeOf(x), ref x));
            }
            f.Close();
        }

        /// <summary>
        /// All five parts carry the same number n, and the client number is "P" + n, so 7 gives
        /// "P7". PatientsAreAddedReadUpdatedAndRemoved checks this number in every part when it
        /// reads the patient back.
        /// </summary>
        private static PatientV3 NewPatient(uint n, string nom)
        {
            return new PatientV3
            {
                Client = new ClientV3 { EtatCivil = new EtatCivilV3 { Numero = n, Nom = nom, Prenom = "Élise" }, NumeroClient = "P" + n },
                Client2 = new Client2V3 { EtatCivilPatient = new EtatCivilV3 { Numero = n, Nom = nom }, NombreChampsSupp = 13 },
                Client3 = new Client3V3 { Patient = new EtatCivilV3 { Numero = n, Nom = nom }, NumeroClient = "P" + n, Adresse1 = "1 rue des Lilas" },
                Client4 = new Client4V3 { NumeroPatient = n },
                ClientMut = new ClientMutuelleV3 { NumeroPatient = n },
            };
        }

        /// <summary>
        /// A missing folder makes Initialize return false and sets the last error. ProcessException
        /// keeps the inner exception's message, so "real cause" replaces the outer text. EndOfFile
        /// maps to BtrieveEOFException, and code 59 gives the message "Erreur: 59, m".
        /// </summary>
        [Fact]
        public void InitialisationAndErrorsAreReported()
        {
            Assert.False(BtrNetDALManager.Initialize(Path.Combine(dir, "none")));
            Assert.Equal("Répertoires des données Cyvelix inexistant.", BtrNetDALManager.GetLastError());
            BtrNetDALManager.ProcessException(new Exception("see inner exception", new Exception("real cause")));
            Assert.Equal("real cause", BtrNetDALManager.GetLastError());
            Assert.IsType<BtrieveEOFException>(BtrNetDALManager.GetBtrNetException(BtrErrorEnum.EndOfFile, "m"));
            Assert.Equal("Erreur: 59, m", BtrNetDALManager.GetBtrNetException((BtrErrorEnum)59, "m").Message);
            BtrNetDALManager.DisposeBtrieve();
        }

        [Fact]
        public async Task PatientsAreAddedReadUpdatedAndRemoved()
        {
            var repo = BtrNetDALManager.PatientRepo;
            var p7 = NewPatient(7, "Dupont");
            p7.Client2.Email = "a@x.fr";
            Assert.True(repo.Add(p7));
            Assert.True(repo.Add(NewPatient(12, "Durand")));
            // a number already taken is refused and the patient under it stays
            Assert.False(repo.Add(NewPatient(7, "Martin")));

            // The read-back must join all five parts of patient 7: the name and first name from
            // Client, the number and email from Client2, the address from Client3, and the patient
            // number from Client4 and ClientMut.
            var p = repo.GetPatientById(7);
            Assert.Equal(new object[] { "Dupont", "Élise", 7u, "a@x.fr", "1 rue des Lilas", 7u, 7u },
                new object[] { p.Client.EtatCivil.Nom, p.Client.EtatCivil.Prenom, p.Client2.EtatCivilPatient.Numero, p.Client2.Email, p.Client3.Adresse1, p.Client4.NumeroPatient, p.ClientMut.NumeroPatient });

            // Update has to rewrite both Client and Client2, since the name and the email are
            // checked again after it.
            p.Client.EtatCivil.Nom = "Dupond";
            p.Client2.Email = "e@x.fr";
            Assert.True(repo.Update(p));
            var q = repo.GetPatientById(7);
            Assert.Equal("Dupond", q.Client.EtatCivil.Nom);
            Assert.Equal("e@x.fr", q.Client2.Email);
            // the personal number is stored right-aligned
            Assert.Equal("    P7", new string(BtrNetManager.GetAllRecords<btrClientsData>(BtrNetDALManager.FILE_CLIENTS_DAT)[0].numPerso));

            // The refused duplicate adds nothing, so the highest number is 12 and there are two
            // records. GetAllPatients returns them in the order 7, 12.
            Assert.Equal(12u, repo.GetLastIdPatient());
            Assert.Equal(2, repo.GetNumberRecords());
            Assert.Equal(new uint[] { 7, 12 }, (await repo.GetAllPatients()).Select(x => x.Client.EtatCivil.Numero));
            Assert.Empty(repo.GetPatientByIdWithSoins(7).Soins);

            // After Remove, patient 7 can no longer be found and CLIENTS2 holds one record,
            // patient 12's. Removing the same patient again returns false.
            Assert.True(repo.Remove(q));
            Assert.Null(repo.GetPatientById(7));
            Assert.Equal(1, BtrNetManager.GetNumberRecords(BtrNetDALManager.FILE_CLIENTS2_DAT));
            Assert.False(repo.Remove(q));
        }

        [Fact]
        public void CareRecordsAreNumberedPerDate()
        {
            var repo = BtrNetDALManager.SoinRepo;
            // The SOINS spec is read before and after SoinRepo is fetched again, and it must still
            // report 3 indexes both times.
            var spec = BtrNetDALManager.GetInfoFileBtrieve(BtrNetDALManager.FILE_SOINS_DAT);
            Assert.Equal(3, spec.NumberIndex);
            Assert.Equal(2, spec.Keys[4].NumKey);
            repo = BtrNetDALManager.SoinRepo;
            Assert.Equal(3, BtrNetDALManager.GetInfoFileBtrieve(BtrNetDALManager.FILE_SOINS_DAT).NumberIndex);

            var d = new DateTime(2024, 5, 2);
            Func<uint, DateTime, string, SoinV3> soin = (c, date, lib) => new SoinV3
            {
                Soin1 = new Soin1V3 { NumeroClient = c, DateDuSoin = date, Libelle = lib, Montant = 23.5m },
                Soin2 = new Soin2V3 { DateDuSoin = date, Observation = "obs " + lib },
            };
            // The insertion order matters to the numbering. Patient 8's record "x" goes in between
            // patient 7's "b" and "c" on the same date.
            foreach (var s in new[] { soin(7, d, "a"), soin(7, d, "b"), soin(8, d, "x"), soin(7, d, "c"), soin(7, d.AddDays(1), "d") })
                Assert.True(repo.Add(s));

            var soins = repo.GetSoinsByPatientId(7);
            // Care records are numbered per date across patients. On 2 May, a gets 0, b gets 1, x
            // (patient 8) gets 2 and c gets 3. The 3 May record starts again at 0, which gives
            // patient 7 the sequence 0, 1, 3, 0.
            Assert.Equal(new uint[] { 0, 1, 3, 0 }, soins.Select(s => s.Soin1.NumeroSoin));
            Assert.Equal("obs c", soins[2].Soin2.Observation);
            Assert.Equal(23.5m, soins[0].Soin1.Montant);
            // The count includes patient 8's record, so 4 for patient 7 plus 1 makes 5.
            Assert.Equal(5, repo.GetNumberRecords());

            soins[1].Soin1.Libelle = "b2";
            soins[1].Soin2.Observation = "obs b2";
            // Updating b must rewrite both the Soin1 label and the Soin2 observation. Removing a a
            // second time returns false, and the list that remains keeps the order b2, c, d.
            Assert.True(repo.Update(soins[1]));
            Assert.True(repo.Remove(soins[0]));
            Assert.False(repo.Remove(soins[0]));
            soins = repo.GetSoinsByPatientId(7);
            Assert.Equal(new[] { "b2", "c", "d" }, soins.Select(s => s.Soin1.Libelle));
            Assert.Equal("obs b2", soins[0].Soin2.Observation);
        }

        [Fact]
        public void AgendaKeepsItsRules()
        {
            // The const files describe two practitioners, and rdvs here go to cabinets 1 and 2.
            WriteConst();
            var repo = BtrNetDALManager.AgendaRepo;
            var day = new DateTime(2024, 6, 3);
            Func<uint, int, int, ushort, string, Rdv> rdv = (cab, h, m, duree, nom) =>
                new Rdv { NumeroCabinet = cab, DateRdv = day.AddHours(h).AddMinutes(m), Duree = duree, NomClient = nom, NumeroClient = 5 };

            // Cabinet 1 gets B from 10:00 to 10:30 and A from 9:00 to 9:30, and cabinet 2 gets C
            // from 9:00 to 9:45. The zero-length "Urgence" at 9:15 is accepted even though it
            // falls inside A.
            Assert.True(repo.Add(rdv(1, 10, 0, 30, "B")));
            Assert.True(repo.Add(rdv(1, 9, 0, 30, "A")));
            Assert.True(repo.Add(rdv(2, 9, 0, 45, "C")));
            Assert.True(repo.Add(rdv(1, 9, 15, 0, "Urgence")));
            // X at 10:29 for 15 minutes overlaps B, which ends at 10:30. A second zero-length rdv
            // at 9:15 is refused with a message mentioning "urgence".
            Assert.Contains("Chevauchement", Assert.Throws<Exception>(() => repo.Add(rdv(1, 10, 29, 15, "X"))).Message);
            Assert.Contains("urgence", Assert.Throws<Exception>(() => repo.Add(rdv(1, 9, 15, 0, "U2"))).Message);
            // D starts at 10:30, exactly when B ends, and is accepted. An rdv with only a cabinet
            // set is refused with false, not an exception.
            Assert.True(repo.Add(rdv(1, 10, 30, 15, "D")));
            Assert.False(repo.Add(new Rdv { NumeroCabinet = 1 }));

            // Cabinet 1's day comes back sorted by time: A 9:00, Urgence 9:15, B 10:00, D 10:30.
            // Across all cabinets and in the full agenda there are 5, counting C.
            var rdvs = repo.GetRdvCabinetFromDay(1, day);
            Assert.Equal(new[] { "A", "Urgence", "B", "D" }, rdvs.Select(r => r.NomClient));
            Assert.Equal(day.AddHours(9).AddMinutes(15), rdvs[1].DateRdv);
            Assert.Equal(5, repo.GetRdvAllCabinetFromDay(day).Count);
            Assert.Equal(5, repo.LoadFullAgenda().Count);
            Assert.Empty(repo.GetRdvCabinetFromDay(1, day.AddDays(1)));

            // Update and Remove find the rdv by cabinet and start time. B at 10:00 becomes B2
            // lasting 20 minutes, and A is removed even though the name and duration passed are
            // empty.
            Assert.True(repo.Update(rdv(1, 10, 0, 20, "B2")));
            // Stretching Urgence to 30 minutes from 9:15 runs into A (9:00 to 9:30), which still
            // exists at this point, so it is refused.
            Assert.Contains("Chevauchement", Assert.Throws<Exception>(() => repo.Update(rdv(1, 9, 15, 30, "Urgence"))).Message);
            Assert.True(repo.Remove(rdv(1, 9, 0, 0, "")));
            Assert.Equal(new[] { "Urgence", "B2", "D" }, repo.GetRdvCabinetFromDay(1, day).Select(r => r.NomClient));
            Assert.Equal(20, repo.GetRdvCabinetFromDay(1, day)[1].Duree);

            // removing or updating one rdv leaves the others' phone, colours, SMS delay and remark number
            var kept = rdv(1, 11, 0, 15, "E");
            kept.RdvV3.Telephone = "0644444444"; kept.RdvV3.Couleurs = 3; kept.RdvV3.DelaiSms = 2; kept.RdvV3.NumeroRemarque = 3;
            Assert.True(repo.Add(kept));
            // E at 11:00 comes after D (10:30 to 10:45), so it is accepted. Removing D and
            // updating B then must leave E's stored fields as they were.
            Assert.True(repo.Remove(rdv(1, 10, 30, 0, "")));
            Assert.True(repo.Update(rdv(1, 10, 0, 25, "B3")));
            var e = repo.GetRdvCabinetFromDay(1, day).Single(r => r.NomClient == "E").RdvV3;
            Assert.Equal(new object[] { "0644444444", (ushort)3, (byte)2, 3u }, new object[] { e.Telephone, e.Couleurs, e.DelaiSms, e.NumeroRemarque });

            // removing the last rdv of a day removes the day
            var agenda2 = string.Format(BtrNetDALManager.FILE_AGENDA_DAT, 2);
            // C was cabinet 2's only rdv, so the file holds no record afterwards. Removing it
            // again still returns true, unlike the second removals of patients and care records.
            Assert.True(repo.Remove(rdv(2, 9, 0, 0, "")));
            Assert.Equal(0, BtrNetManager.GetNumberRecords(agenda2));
            Assert.True(repo.Remove(rdv(2, 9, 0, 0, "")));
        }

        [Fact]
        public void AgendaRefusesAnRdvRunningIntoTheNext()
        {
            WriteConst();
            var repo = BtrNetDALManager.AgendaRepo;
            var day = new DateTime(2024, 6, 3);
            Func<int, int, ushort, string, Rdv> rdv = (h, m, duree, nom) =>
                new Rdv { NumeroCabinet = 1, DateRdv = day.AddHours(h).AddMinutes(m), Duree = duree, NomClient = nom, NumeroClient = 5 };

            // A runs from 9:00 to 9:30 and B from 10:00 to 10:30.
            Assert.True(repo.Add(rdv(10, 0, 30, "B")));
            Assert.True(repo.Add(rdv(9, 0, 30, "A")));
            // X from 9:45 to 10:15 runs into B, and stretching A to 75 minutes (9:00 to 10:15)
            // does too; both are refused. Updating at 9:15, where no rdv starts, returns false. A
            // therefore keeps its 30 minutes.
            Assert.Contains("Chevauchement", Assert.Throws<Exception>(() => repo.Add(rdv(9, 45, 30, "X"))).Message);
            Assert.Contains("Chevauchement", Assert.Throws<Exception>(() => repo.Update(rdv(9, 0, 75, "A"))).Message);
            Assert.False(repo.Update(rdv(9, 15, 15, "Y")));
            Assert.Equal(new[] { "A", "B" }, repo.GetRdvCabinetFromDay(1, day).Select(r => r.NomClient));
            Assert.Equal(30, repo.GetRdvCabinetFromDay(1, day)[0].Duree);
        }

        [Fact]
        public void PracticeConfigIsReadFromTheConstFiles()
        {
            WriteConst();
            Assert.True(BtrNetDALManager.CabDetailsRepo.Add(new CabinetDetails { CabinetDetailsId = 1, CodeClient = "C042" }));
            // GetCabinet builds the practice from both const files plus the details record. The
            // practitioners come in file order, each paired with the CONST_W2 record at the same
            // position, and the details carry code C042.
            var cab = BtrNetDALManager.CabinetRepo.GetCabinet();
            Assert.Equal("Annecy-le-Vieux", cab.CabinetCommun.Ville);
            Assert.Equal(new[] { "Dr Paul Morel", "Dr Hélène Morel" }, cab.Praticiens.Select(x => x.PratWV3.Nom));
            Assert.Equal(new[] { "p@lac.fr", "h@lac.fr" }, cab.Praticiens.Select(x => x.PratW2V3.Email));
            Assert.Equal("C042", cab.CabinetDetails.CodeClient);
        }

        [Fact]
        public void PracticeDetailsAreAddedUpdatedAndRemoved()
        {
            var repo = BtrNetDALManager.CabDetailsRepo;
            // With no details stored, GetCabinetDetails gives null.
            Assert.Null(repo.GetCabinetDetails());
            var details = new CabinetDetails { CabinetDetailsId = 1, CodeClient = "C042", Datas = new string('a', 1500) };
            Assert.True(repo.Add(details));
            // Adding the same id again raises BtrieveDuplicateKeyValueException. A CabinetDetails
            // with nothing set fails earlier, in the conversion to the Btrieve record.
            Assert.Throws<BtrieveDuplicateKeyValueException>(() => repo.Add(details));
            Assert.Throws<ConversionNetToBtrException>(() => repo.Add(new CabinetDetails()));

            var d = repo.GetCabinetDetails();
            // All 1500 characters of Datas must come back.
            Assert.Equal(1500, d.Datas.Length);
            d.DatasR = "refresh";
            Assert.True(repo.Update(d));
            Assert.Equal("refresh", repo.GetCabinetDetails().DatasR);
            Assert.True(repo.Remove(d));
            Assert.Null(repo.GetCabinetDetails());
        }

        [Fact]
        public void QuotesAreGroupedByProposition()
        {
            var date = new DateTime(2024, 2, 1);
            // Each line is keyed by cabinet, patient, quote, proposition, date and line number.
            Func<short, uint, short, short, short, btrDevis> line = (cab, pat, dev, prop, num) => new Devis1V3
            {
                NumeroCabinet = cab, NumeroPatient = pat, NumeroDevis = dev, NumeroProposition = prop, DateDevis = date, NumeroLigne = num, Montant = 100m
            }.ConversionNetToBtr<Devis1V3, btrDevis>();
            Insert(BtrNetDALManager.FILE_DEVIS_DAT, line(1, 7, 1, 1, 1), line(1, 7, 1, 1, 2), line(1, 7, 1, 2, 1), line(1, 7, 2, 1, 1), line(1, 8, 1, 1, 1));
            Insert(BtrNetDALManager.FILE_DEVIS2_DAT, new btrDevis2 { cabinet = 1, numPatient = 7, numDev = 1, numProp = 1, date = BtrHelper.GetDateLongueV3(date), numLigne = 2, montantRembourse = 1250 });
            Insert(BtrNetDALManager.FILE_OBSDEVIS_DAT, new btrDevisObservation { cabinet = 1, numPatient = 7, numDev = 1, numProp = 1, date = BtrHelper.GetDateLongueV3(date), numLigne = 2, texte = "Observation".ToCharArray() });

            var devis = BtrNetDALManager.DevisRepo.GetDevisByNumero(1, 7, 1);
            // Quote 1 of patient 7 groups into proposition 1 with 2 lines and proposition 2 with 1
            // line.
            Assert.Equal(new[] { 2, 1 }, devis.Propositions.Select(p => p.Lignes.Count));
            Assert.Equal(new short[] { 1, 2 }, devis.Propositions.Select(p => p.NumeroProposition));
            // The stored reimbursement of 1250 is read back as 12.5, that is, in hundredths.
            Assert.Equal(12.5m, devis.Propositions[0].Lignes[1].Devis2.MontantRembourse);
            Assert.Equal("Observation", devis.Propositions[0].Lignes[1].DevisObs.Texte);
            Assert.Equal(100m, devis.Propositions[0].Lignes[0].Devis1.Montant);

            // Every quote in the file is listed: patient 7's quote 1 with 3 lines, then its quote
            // 2 and patient 8's quote 1 with 1 line each.
            Assert.Equal(new[] { 3, 1, 1 }, BtrNetDALManager.DevisRepo.GetAllDevis().Select(x => x.Propositions.Sum(p => p.Lignes.Count)));
        }

        [Fact]
        public void LastQuoteOfTheFileIsReadOnce()
        {
            var date = new DateTime(2024, 2, 1);
            Func<short, uint, short, btrDevis> line = (cab, pat, num) => new Devis1V3
            {
                NumeroCabinet = cab, NumeroPatient = pat, NumeroDevis = 1, NumeroProposition = 1, DateDevis = date, NumeroLigne = num, Montant = 100m
            }.ConversionNetToBtr<Devis1V3, btrDevis>();
            // Patient 8's quote is the last in the file. Its two lines must each come back once,
            // as 1 and 2.
            Insert(BtrNetDALManager.FILE_DEVIS_DAT, line(1, 7, 1), line(1, 8, 1), line(1, 8, 2));
            Assert.Equal(new short[] { 1, 2 }, BtrNetDALManager.DevisRepo.GetDevisByNumero(1, 8, 1).Propositions.Single().Lignes.Select(l => l.Devis1.NumeroLigne));
        }

        [Fact]
        public async Task ActsAreReadByFamilyAndByCode()
        {
            Insert(BtrNetDALManager.FILE_FAMILLESACTES_DAT,
                new ActeFamilleV3 { Code = "PRO", Libelle = "Prothèses" }.ConversionNetToBtr<ActeFamilleV3, btrFamilleActe>(),
                new ActeFamilleV3 { Code = "CON", Libelle = "Consultations" }.ConversionNetToBtr<ActeFamilleV3, btrFamilleActe>());
            Func<ushort, string, string, string, btrParamActe> acte = (cab, fam, code, ccam) => new ActeParamV3
            {
                NumeroCabinet = cab, CodeFamille = fam, Code = code, Prix = 25m, DepassementCMU = new DepasCMUV3 { CodeCCAM = ccam }
            }.ConversionNetToBtr<ActeParamV3, btrParamActe>();
            // Cabinet 1's CON acts are inserted as C002 and then C001, and cabinet 2 also has a
            // C001.
            Insert(BtrNetDALManager.FILE_ACTESPARAM_DAT, acte(1, "CON", "C002", ""), acte(1, "PRO", "P001", "HBLD038"), acte(2, "CON", "C001", ""), acte(1, "CON", "C001", ""));

            var repo = BtrNetDALManager.ActesRepo;
            // Families come back as CON then PRO, although they were inserted in the opposite
            // order. The async call returns the same order.
            Assert.Equal(new[] { "CON", "PRO" }, repo.getFamillesActes().Select(f => f.Code));
            Assert.Equal(new[] { "Consultations", "Prothèses" }, (await repo.getFamillesActesAsync()).Select(f => f.Libelle));
            // Only cabinet 1's CON acts are listed, in the order inserted, C002 before C001. The
            // lookup by CCAM code finds P001.
            Assert.Equal(new[] { "C002", "C001" }, repo.getActes("CON", 1).Select(a => a.Code));
            Assert.Equal("P001", repo.getActesFromCodes(new List<string> { "HBLD038" }, 1).Single().Code);
        }

        [Fact]
        public void MedicalQuestionnairesAreReadByPatient()
        {
            Func<int, DateTime, string, btrQuestMed> qm = (c, d, r) =>
                new QMedicalV3 { NumeroClient = c, DateQuestionnaire = d, Reponses = r }.ConversionNetToBtr<QMedicalV3, btrQuestMed>();
            // Patient 7's questionnaires are inserted with the 2024 one first. Patients 6 and 8
            // have one each.
            Insert(BtrNetDALManager.FILE_QMEDICAL_DAT, qm(8, new DateTime(2024, 1, 1), "r3"), qm(7, new DateTime(2024, 3, 1), "r2"), qm(7, new DateTime(2023, 3, 1), "r1"), qm(6, new DateTime(2024, 1, 1), "r0"));
            var list = BtrNetDALManager.QMedicalRepo.GetQmPatient(7);
            // Only patient 7's questionnaires are returned, oldest first, so r1 from 2023 comes
            // before r2. A patient with none gives an empty list.
            Assert.Equal(new[] { "r1", "r2" }, list.Select(q => q.Reponses));
            Assert.Equal(new DateTime(2023, 3, 1), list[0].DateQuestionnaire);
            Assert.Empty(BtrNetDALManager.QMedicalRepo.GetQmPatient(9));
        }

        [Fact]
        public void FileToolsReadCreateAndCloneFiles()
        {
            var info = BtrNetDALManager.GetInfoFileBtrieve(BtrNetDALManager.FILE_CLIENTS3_DAT);
            // CLIENTS3 has a record length of 896 and 10 indexes.
            Assert.Equal(896, info.Length);
            Assert.Equal(10, info.NumberIndex);
            var copy = Path.Combine(dir, "Clieindx2.dat");
            // CreateNewFile builds an empty file from that spec. Reading it back gives the same
            // length, index count and last key segment position and type.
            Assert.True(BtrNetDALManager.CreateNewFile(copy, info));
            var copied = BtrNetDALManager.GetInfoFileBtrieve(copy);
            Assert.Equal(new object[] { (short)896, (short)10, (short)725, (byte)11 }, new object[] { copied.Length, copied.NumberIndex, copied.Keys[9].Position, copied.Keys[9].Type });
            // Creating over an existing file throws ArgumentException, and a missing file's spec
            // is null.
            Assert.Throws<ArgumentException>(() => BtrNetDALManager.CreateNewFile(copy, info));
            Assert.Null(BtrNetDALManager.GetInfoFileBtrieve(Path.Combine(dir, "none.dat")));
            // CopyClient3Btrieve succeeds and leaves no Clone.dat in the data folder.
            Assert.True(BtrNetDALManager.CopyClient3Btrieve());
            Assert.False(File.Exists(Path.Combine(dir, "Clone.dat")));
        }
    }
}
