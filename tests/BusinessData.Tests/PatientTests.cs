/*
 * Tests how PatientBTRModel keeps a pair of records, one in CLIENTS.DAT and one in CLIEINDX.DAT,
 * under one patient number. Inserts hand out numbers. Reads work by number or by name and return
 * both halves together. PatientHelper.All lists and filters patients the way the booking site
 * does. The rules tests write one half directly through the single-file models, then check that a
 * pair insert is rolled back as a whole and that a delete still succeeds when one half is missing.
 * The model is opened in the constructor and closed in Dispose, around each test.
 */
using System;
using System.Linq;
using Business.Data.BTR;
using Business.Data.Helpers;
using InteropOW_C;
using Xunit;

namespace BusinessData.Tests
{
    public class PatientTests : IDisposable
    {
        private readonly Practice _practice = new Practice();
        private readonly PatientBTRModel _patients = new PatientBTRModel();

        public PatientTests()
        {
            _patients.SetConnectionPath(_practice.Path);
            // Open must succeed here, since every test calls the model without opening it again.
            Assert.Equal(StatusBtr.Success, _patients.Open());
        }

        public void Dispose()
        {
            _patients.Close();
            _patients.Dispose();
            _practice.Dispose();
        }

        /// <summary>
        /// Builds both halves with matching names. numPerso is left null unless given, and the two
        /// halves carry different phone fields.
        /// </summary>
        private static Client_M Patient(string nom, string prenom, string numPerso = null) => new Client_M
        {
            cli = new Cli_M { etCiv = new EtCivil_M { civil = "M.", nom = nom, prenom = prenom }, numPerso = numPerso, telPers = "0102030405", DateNaissance = new DateTime(1975, 6, 30), IsSMS = 1, cabinet = 1 },
            cliIndx = new CliIndx_M { Patient = new EtCivEx_M { civil = "M.", nom = nom, prenom = prenom }, Payeur = new EtCivEx_M(), NumTel1 = "0601020304" }
        };

        private uint Insert(Client_M patient)
        {
            // A null index asks the model to choose the number. The number it assigns comes back
            // through the same ref argument.
            object index = null;
            Assert.True(_patients.InsertBTRVRow(patient, ref index));
            return (uint)index;
        }

        // ---- the job: CYVORIA's patient sync and ManagerDAL's booking site read and add patients ----

        [Fact]
        public void PatientsAreAddedToBothFilesAndFoundByNumberAndName()
        {
            Assert.Equal(1u, Insert(Patient("MARTIN", "Paul")));
            Assert.Equal(2u, Insert(Patient("DUPONT", "Anne")));
            // After numbers 1 and 2 are handed out, LastID reads 3.
            Assert.Equal(3u, _patients.LastID);

            var dupont = (Client_M)_patients.GetBTRVRow(2u);
            // A null numPerso is filled with the patient number right-aligned in six characters, "
            // 2", in both halves. jwCheck is the same in both halves and, as checked next, is
            // non-zero.
            Assert.Equal(new object[] { "DUPONT", "Anne", "     2", "     2", dupont.cli.jwCheck, new DateTime(1975, 6, 30), "0601020304" },
                         new object[] { dupont.cli.etCiv.nom, dupont.cliIndx.Patient.prenom, dupont.cli.numPerso, dupont.cliIndx.numPerso,
                                        dupont.cliIndx.jwCheck, dupont.cli.DateNaissance, dupont.cliIndx.NumTel1 });
            Assert.NotEqual(0, dupont.cli.jwCheck);
            // Passing a string instead of a number looks the patient up by name.
            Assert.Equal(1u, ((Client_M)_patients.GetBTRVRow("MARTIN")).cli.etCiv.numero);

            // ManagerDAL lists them as PatientHelper.All does: one step per record, key passed back.
            var all = PatientHelper.All(_practice.Path, null);
            Assert.Equal(new[] { "1 MARTIN Paul", "2 DUPONT Anne" }, all.Select(p => p.PatientId + " " + p.Name + " " + p.FirstName));
            // The filter returns only DUPONT. PatientId 99 matches no one, so it does not narrow
            // the result to nothing, and "ann" still finds "Anne".
            Assert.Equal(new uint[] { 2 }, PatientHelper.All(_practice.Path, new PatientHelper { PatientId = 99, FirstName = "ann" }).Select(p => p.PatientId));
        }

        // ---- the rules: the pair is written and removed in one transaction ----

        [Fact]
        public void APairThatCannotBeWrittenWholeIsNotWrittenAtAll()
        {
            object index = null;
            Client_M mismatch = Patient("MARTIN", "Paul", "   A12");
            mismatch.cliIndx.numPerso = "   B12";
            // The two halves give different numPerso values, so the insert is refused.
            Assert.False(_patients.InsertBTRVRow(mismatch, ref index));

            // Number 1 is taken in the index file only: the record written to the main file is rolled back.
            var indexFile = new PatientIndexBaseModel();
            indexFile.SetConnectionPath(_practice["CLIEINDX.DAT"]);
            Assert.Equal(StatusBtr.Success, indexFile.Open());
            object one = 1u;
            // Number 1 is put straight into the index file only, so the pair insert below collides
            // on that number.
            Assert.True(indexFile.InsertBTRVRow(Patient("SEUL", "Index").cliIndx, ref one));
            indexFile.Close();
            index = null;
            Assert.False(_patients.InsertBTRVRow(Patient("DUPONT", "Anne"), ref index));
            // The main file is left empty, which shows its half of the failed pair was undone as
            // well.
            Assert.Equal(0, _patients.NumberOfRecords);
        }

        [Fact]
        public void APatientMissingFromOneFileIsStillDeletedFromTheOther()
        {
            var mainFile = new PatientBaseModel();
            mainFile.SetConnectionPath(_practice["CLIENTS.DAT"]);
            Assert.Equal(StatusBtr.Success, mainFile.Open());
            object seven = 7u;
            // Number 7 exists in the main file only, with no matching index record.
            Assert.True(mainFile.InsertBTRVRow(Patient("SEUL", "Principal").cli, ref seven));
            mainFile.Close();

            Assert.True(_patients.DeleteBTRVRow(7u));
            // The delete reports success, and the main file ends up empty.
            Assert.Equal(0, _patients.NumberOfRecords);
        }
    }
}
