/*
 * Runs the Btrieve wrapper in BtrNetLib against a fresh data folder for each test. The constructor
 * starts the engine on that folder, and Dispose deletes it afterwards. Most tests first fill a
 * family-of-acts file with FillFamilies, then check four things: typed key reads through
 * BtrFileBase, whole-file helpers on BtrNetManager, model-to-record conversions, and the V3 date,
 * time and string codecs in BtrHelper. The last two tests write the variable zone of a Client2V3
 * into its ArrayData, then read it back through a second object that shares the same bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BtrNetLib;
using BtrNetLib.Btrieve;
using BtrNetModel.EntitiesV3;
using Xunit;
using static BtrNetLib.Interop.InteropBtrieve;

namespace BtrNet.Tests
{
    /// <summary>BtrNetLib: engine, typed files, whole-file tools, conversions, codecs, Clients2 zone.</summary>
    public class BtrNetLibTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own folder, made with
        /// two agendas.
        /// </summary>
        private readonly string dir = DataFolder.Create();

        public void Dispose()
        {
            // The delete is recursive, so the .dat files each test creates go with the folder.
            Directory.Delete(dir, true);
        }

        public BtrNetLibTests()
        {
            // Every test runs after this call, which points the engine at the folder. That is why
            // tests can later pass a bare file name such as "famactes.dat" and have it found.
            Assert.Equal(0, BtrNetManager.InitBtrieve(dir));
            Assert.Equal(dir, BtrNetManager.BtrieveDataPath);
        }

        /// <summary>
        /// A minimal record and model pair, used only to check that a decimal model property mapped
        /// to a float record field survives the round trip.
        /// </summary>
        public struct btrFloatRate { public float taux; }
        public class FloatRate { [BtrNetModel.BtrConversion(BtrField1 = "taux")] public decimal Taux { get; set; } }

        /// <summary>
        /// Builds the record through the same model-to-record conversion the application uses, so
        /// the bytes written match what ConversionNetToBtr produces.
        /// </summary>
        private static btrFamilleActe Fam(string code, string libelle)
        {
            return new ActeFamilleV3 { Code = code, Libelle = libelle }.ConversionNetToBtr<ActeFamilleV3, btrFamilleActe>();
        }

        /// <summary>
        /// Inserts in the order SOI, CON, PRO. Reads along key 0 come back as CON, PRO, SOI, which
        /// shows the key orders the records and not the insert order.
        /// </summary>
        private string FillFamilies()
        {
            var name = Path.Combine(dir, "famactes.dat");
            var f = new BtrFileBase<btrFamilleActe>(name);
            Assert.Equal(0, f.Open());
            foreach (var c in new[] { "SOI", "CON", "PRO" })
            {
                var r = Fam(c, "Famille é€œ " + c);
                Assert.Equal(BtrErrorEnum.Ok, f.Index(BtrOperationEnum.Insert, ref r));
            }
            f.Close();
            return name;
        }

        [Fact]
        public void TypedFileOpensIndexesAndCloses()
        {
            FillFamilies();
            var f = new BtrFileBase<btrFamilleActe>(Path.Combine(dir, "famactes.dat"));
            Assert.Equal(0, f.Open());
            var d = new btrFamilleActe();
            // A GetEqual on key 0 with "PRO" reads that record and sets the position. The
            // following GetNext therefore returns SOI, the only code above PRO, and a second
            // GetNext hits the end of the file.
            Assert.Equal(BtrErrorEnum.Ok, f.Index(BtrOperationEnum.GetEqual, 0, ref d, "PRO"));
            Assert.Equal("Famille é€œ PRO", BtrHelper.GetString(d.libelle));
            // The read length is the full record size. The same 128 appears for every record that
            // GetAllBinaryRecords returns.
            Assert.Equal(128, f.ReadRecordLength);
            Assert.Equal(BtrErrorEnum.Ok, f.Index(BtrOperationEnum.GetNext, 0, ref d));
            Assert.Equal("SOI", BtrHelper.GetString(d.code));
            Assert.Equal(BtrErrorEnum.EndOfFile, f.Index(BtrOperationEnum.GetNext, 0, ref d));
            Assert.Equal(BtrErrorEnum.KeyNotFound, f.Index(BtrOperationEnum.GetEqual, 0, ref d, "XYZ"));
            // a key part of another type is refused without calling the engine
            Assert.Equal(BtrErrorEnum.KeyNotFound, f.Index(BtrOperationEnum.GetEqual, 0, ref d, 1.5));
            f.Close();
            // Reopening the same BtrFileBase after Close is expected to return 1 rather than 0. A
            // path that was never created returns 12.
            Assert.Equal(1, f.Open());
            Assert.Equal(12, new BtrFileBase<btrFamilleActe>(Path.Combine(dir, "none.dat")).Open());
        }

        [Fact]
        public void FileIsCreatedFromASpecAndGetsAnIndex()
        {
            var name = Path.Combine(dir, "new.dat");
            // arKeys is sized at 24 slots even though NumberIndex is 1. Only slot 0 is filled: a
            // key over the 8-character code at 1-based position 1.
            var spec = new btrFileSpec { Length = 128, PageSize = 4096, NumberIndex = 1, arKeys = new btrKey[24] };
            spec.arKeys[0] = new btrKey { Position = 1, Length = 8, IndexFlag = 0x102, Type = 11 };
            var f = new BtrFileBase<btrFamilleActe>(name);
            Assert.Equal(BtrErrorEnum.Ok, f.CreateNewFile(spec));
            // Creating the file a second time over the existing one must fail, with status 59,
            // rather than overwrite it.
            Assert.Equal((BtrErrorEnum)59, f.CreateNewFile(spec));
            Assert.Equal(0, f.Open());
            foreach (var r in new[] { Fam("B", "zeta"), Fam("A", "alpha") })
            {
                var x = r;
                Assert.Equal(BtrErrorEnum.Ok, f.Index(BtrOperationEnum.Insert, ref x));
            }
            var key = new[] { new btrKey { Position = 9, Length = 40, IndexFlag = 0x103, Type = 11, NumKey = 1 } };
            // The index is added after two records already exist. The GetEqual on key 1 that
            // follows shows those records were indexed too, because "zeta" finds record B.
            Assert.Equal(BtrErrorEnum.Ok, f.CreateIndex(key));
            var d = new btrFamilleActe();
            Assert.Equal(BtrErrorEnum.Ok, f.Index(BtrOperationEnum.GetEqual, 1, ref d, "zeta"));
            Assert.Equal("B", BtrHelper.GetString(d.code));
            f.Close();
            // GetNumberRecords opens the file by its own name, so it is called after Close.
            Assert.Equal(2, BtrNetManager.GetNumberRecords(name));
        }

        [Fact]
        public void WholeFileIsReadAndCounted()
        {
            var name = FillFamilies();
            Assert.Equal(3, BtrNetManager.GetNumberRecords(name));
            Assert.Equal(new[] { "CON", "PRO", "SOI" }, BtrNetManager.GetAllRecords<btrFamilleActe>(name).Select(r => BtrHelper.GetString(r.code)));
            // Each raw record is a char array the full record length. For "Famille é€œ CON", which
            // is 15 characters, the slice taken from index 8 is exactly the libelle, and é, € and
            // œ each take a single char.
            var raw = BtrNetManager.GetAllBinaryRecords(name);
            Assert.Equal(new[] { 128, 128, 128 }, raw.Select(r => r.Length));
            Assert.Equal("Famille é€œ CON", new string(raw[0], 8, 15));
            // A missing file gives -1 rather than an exception.
            Assert.Equal(-1, BtrNetManager.GetNumberRecords(Path.Combine(dir, "none.dat")));
        }

        [Fact]
        public void WholeFileIsReadByItsNameInTheDataFolder()
        {
            FillFamilies();
            Assert.Equal(new[] { "CON", "PRO", "SOI" }, BtrNetManager.GetAllRecords<btrFamilleActe>("famactes.dat").Select(r => BtrHelper.GetString(r.code)));
            Assert.Equal(3, BtrNetManager.GetAllBinaryRecords("famactes.dat").Count);
        }

        [Fact]
        public void FileIsClonedAndCopied()
        {
            var name = FillFamilies();
            var clone = Path.Combine(dir, "clone.dat");
            // CloneFile copies the file's structure but none of its records, so the clone counts
            // 0. CopyFile copies the records too, and they compare equal record by record.
            Assert.True(BtrNetManager.CloneFile(name, clone));
            Assert.Equal(0, BtrNetManager.GetNumberRecords(clone));
            var copy = Path.Combine(dir, "copy.dat");
            Assert.True(BtrNetManager.CopyFile(name, copy));
            Assert.Equal(BtrNetManager.GetAllBinaryRecords(name), BtrNetManager.GetAllBinaryRecords(copy));
            // Cloning a missing file returns false instead of throwing.
            Assert.False(BtrNetManager.CloneFile(Path.Combine(dir, "none.dat"), clone));
        }

        [Fact]
        public void RecordsAndModelsConvertBothWays()
        {
            var acte = new ActeParamV3
            {
                NumeroCabinet = 2, CodeFamille = "CON", Code = "HBLD038", Libelle = "Détartrage", Prix = 28.92m,
                DepassementCMU = new DepasCMUV3 { CodeCCAM = "HBLD038", Plafond = 1.5m }
            };
            // Decimal amounts are stored as whole hundredths: 28.92 becomes 2892 and a Plafond of
            // 1.5 becomes 150. The nested DepasCMUV3 fills the record's depasCMU.
            var btr = acte.ConversionNetToBtr<ActeParamV3, btrParamActe>();
            Assert.Equal(2892, btr.prix);
            Assert.Equal(150, btr.depasCMU.plafond);
            // Fam keeps its fixed array size of 8 whatever the model's text holds.
            Assert.Equal(8, btr.Fam.Length);
            // The reverse conversion divides by 100 again and rebuilds the nested model, so every
            // value listed compares equal to the original.
            var back = btr.ConversionBtrToNet<btrParamActe, ActeParamV3>();
            Assert.Equal(new object[] { (ushort)2, "CON", "HBLD038", "Détartrage", 28.92m, "HBLD038", 1.5m },
                new object[] { back.NumeroCabinet, back.CodeFamille, back.Code, back.Libelle, back.Prix, back.DepassementCMU.CodeCCAM, back.DepassementCMU.Plafond });

            // a decimal kept in a float field is written and read back as it is
            var rate = new FloatRate { Taux = 2.5m }.ConversionNetToBtr<FloatRate, btrFloatRate>();
            Assert.Equal(2.5f, rate.taux);
            Assert.Equal(2.5m, rate.ConversionBtrToNet<btrFloatRate, FloatRate>().Taux);

            // a text longer than its field is cut to the field
            Assert.Equal("ABCDEFGH", new string(new ActeFamilleV3 { Code = "ABCDEFGHIJ" }.ConversionNetToBtr<ActeFamilleV3, btrFamilleActe>().code));

            // lists fill every slot of the record's array, and come back with all of them
            var day = new AgendaDayV3 { DateRdv = new DateTime(2024, 3, 5), NombreRdv = 1 };
            // Only one appointment is given. Its remark bytes 1 and 2 land at the start of
            // RemarqRDV, and the rest of the field reads as 0.
            day.Rdvs.Add(new RdvV3 { DateRdv = new DateTime(2024, 3, 5, 14, 30, 0), Duree = 30, NomClient = "Dupont", DataRemarqueRdv = new List<byte> { 1, 2 } });
            var bday = day.ConversionNetToBtr<AgendaDayV3, btrAgendaDay>();
            // The day's date is stored with the same short-date code that GetDateCourteV3
            // computes.
            Assert.Equal(new DateTime(2024, 3, 5).GetDateCourteV3(), bday.Jour);
            Assert.Equal(150, bday.RDV.Length);
            // The time is stored as hour and minute digits in hexadecimal form: 14:30 becomes
            // 0x1430.
            Assert.Equal(0x1430, bday.RDV[0].Heure);
            Assert.Equal(new byte[] { 1, 2, 0 }, bday.RDV[0].RemarqRDV.Take(3));
            var back2 = bday.ConversionBtrToNet<btrAgendaDay, AgendaDayV3>();
            Assert.Equal(new DateTime(2024, 3, 5), back2.DateRdv);
            // The reverse conversion returns one model for each of the 150 slots, including the
            // empty ones. An empty slot gives a default DateTime.
            Assert.Equal(150, back2.Rdvs.Count);
            // Each appointment slot holds only the hour, so its DateRdv comes back on 1 January of
            // year 1 at 14:30.
            Assert.Equal(new DateTime(1, 1, 1, 14, 30, 0), back2.Rdvs[0].DateRdv);
            Assert.Equal("Dupont", back2.Rdvs[0].NomClient);
            Assert.Equal(new DateTime(), back2.Rdvs[1].DateRdv);
        }

        [Fact]
        public void V3DateAndTimeCodecs()
        {
            var d = new DateTime(2023, 4, 15, 9, 5, 0);
            // The long date is (year − 1900) × 10000 + month × 100 + day. For 15 April 2023 that
            // is 123 × 10000 + 4 × 100 + 15 = 1230415. DateTime.MinValue encodes as -1.
            Assert.Equal(1230415, BtrHelper.GetDateLongueV3(d));
            Assert.Equal(-1, BtrHelper.GetDateLongueV3(DateTime.MinValue));
            Assert.Equal(d.Date, BtrHelper.GetDateFromDateLongue(1230415));
            // Month 13 does not throw: 1231315 decodes to 1 January 2023. An impossible day, 31
            // February in 1230231, decodes to DateTime.MinValue.
            Assert.Equal(new DateTime(2023, 1, 1), BtrHelper.GetDateFromDateLongue(1231315));
            Assert.Equal(DateTime.MinValue, BtrHelper.GetDateFromDateLongue(1230231));
            // The short date counts days with 1 January 1980 as 0, and 1980 has 366 days. A date
            // before that base gives 0, not a negative count.
            Assert.Equal(366, BtrHelper.GetDateCourteV3(new DateTime(1981, 1, 1)));
            Assert.Equal(0, BtrHelper.GetDateCourteV3(new DateTime(1979, 12, 31)));
            Assert.Equal(0x0905, BtrHelper.GetHeureCourteV3(d));
            Assert.Equal(0x2359, new DateTime(2000, 1, 1, 23, 59, 0).GetHeureCourteV3());
            // Decoding the short date and the hex-digit hour together rebuilds the full date and
            // time, with seconds at zero.
            Assert.Equal(d, BtrHelper.GetDateFromDateCourte(d.GetDateCourteV3(), d.GetHeureCourteV3()));
            Assert.Equal(d, BtrHelper.AddHeureCourte(d.Date, 0x0905));
            // GetString stops at the first NUL and trims spaces by default. Passing false keeps
            // the spaces but still stops at the NUL.
            Assert.Equal("ab", BtrHelper.GetString(" ab \0cd".ToCharArray()));
            Assert.Equal(" ab ", BtrHelper.GetString(" ab \0cd".ToCharArray(), false));
        }

        [Fact]
        public void Clients2VariableZoneIsWrittenAndRead()
        {
            var cli = new Client2V3
            {
                NombreChampsSupp = 13, AT1 = "AT-1", Caisse = "CPAM 74", Email = "a@b.fr",
                PeriodeDroits = new PeriodeDroitsV3
                {
                    ListePeriodeDroitsAMO = new List<DatePeriodeV3> { new DatePeriodeV3 { DateDebut = new DateTime(2024, 1, 1), DateFin = new DateTime(2024, 12, 31) } }
                },
                ParcoursDeSoin = new SituationPdsV3 { Situation = "T", MedecinTraitant = new IdentPraticienV3 { Nom = "Martin" } }
            };
            // SetDataZoneVariable serializes the object's extra fields into its own ArrayData.
            // Text fields, lists and nested objects all go into that one byte array.
            ClientZoneVariable.SetDataZoneVariable(cli);
            // The first two bytes, read low byte first, must add up to 768 after this write.
            Assert.Equal(768, cli.ArrayData[0] + cli.ArrayData[1] * 256);

            // A reader needs NombreChampsSupp as well as the bytes, because that count decides how
            // many fields are decoded. Fields left unset when written, such as AT2 and Tel3, come
            // back null.
            var read = new Client2V3 { NombreChampsSupp = 13, ArrayData = cli.ArrayData };
            ClientZoneVariable.GetDataZoneVariable(read);
            Assert.Equal(new[] { "AT-1", null, "CPAM 74", null, "a@b.fr" }, new[] { read.AT1, read.AT2, read.Caisse, read.Tel3, read.Email });
            Assert.Equal(new DateTime(2024, 12, 31), read.PeriodeDroits.ListePeriodeDroitsAMO[0].DateFin);
            Assert.Equal("Martin", read.ParcoursDeSoin.MedecinTraitant.Nom);

            // fields past NombreChampsSupp are absent from the record
            var older = new Client2V3 { NombreChampsSupp = 7, ArrayData = cli.ArrayData };
            ClientZoneVariable.GetDataZoneVariable(older);
            Assert.Equal("CPAM 74", older.Caisse);
            // With a count of 7, Caisse still decodes. PeriodeDroits and Email lie past the count,
            // so they stay null instead of being read from the bytes.
            Assert.Null(older.PeriodeDroits);
            Assert.Null(older.Email);
        }

        [Fact]
        public void Clients2VariableZoneKeepsAccentedText()
        {
            var cli = new Client2V3 { NombreChampsSupp = 13, NomdeJeuneFille = "Lœuvre-Hérault", Email = "m@b.fr" };
            ClientZoneVariable.SetDataZoneVariable(cli);
            // record text is Windows-1252: œ is 0x9C
            Assert.Equal(new byte[] { 0x4C, 0x9C, 0x75 }, cli.ArrayData.Skip(cli.ArrayData[32] + cli.ArrayData[33] * 256 - 716).Take(3));

            var read = new Client2V3 { NombreChampsSupp = 13, ArrayData = cli.ArrayData };
            ClientZoneVariable.GetDataZoneVariable(read);
            // Reading decodes the same code page back, so the accented name and the field after it
            // both match.
            Assert.Equal(new[] { "Lœuvre-Hérault", "m@b.fr" }, new[] { read.NomdeJeuneFille, read.Email });
        }
    }
}
