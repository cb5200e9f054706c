/*
 * Builds one shared practice and runs WpfCClient view models and managers against it. The practice
 * creates a data folder holding one patient, MARTIN Paul, and points both registry keys at it.
 * RdvCollection hands that single practice to every test class in the "rdv" collection, so those
 * tests run one after another and share the same files and registry, and the folder is deleted at
 * the end. Each test builds view models directly, drives them as the pages would, and checks what
 * the managers store.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Business.Data.BTR;
using InteropOW_C;
using JsonModel;
using ManagerDAL;
using ManagerDAL.Manager;
using Tests.Shared;
using WpfCClient.Helper;
using WpfCClient.ViewModel;
using Xunit;

namespace Wpf.Tests
{
    /// <summary>
    /// xUnit creates RdvPractice once for the whole collection and disposes it after the last test.
    /// </summary>
    [CollectionDefinition("rdv")]
    public class RdvCollection : ICollectionFixture<RdvPractice> { }

    /// <summary>
    /// A practice for WpfCClient's pages: a data folder made by the engine stand-in's tool with one patient, named
    /// by the registry value that ManagerDAL's PathManager reads (Mono's registry, under MONO_REGISTRY_PATH).
    /// </summary>
    public sealed class RdvPractice : IDisposable
    {
        /// <summary>
        /// A GUID-named root keeps each run's data folder and registry apart.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "rdv-" + Guid.NewGuid().ToString("N"));

        public string Data { get { return Path.Combine(_root, "datas"); } }

        public RdvPractice()
        {
            MkBtrData.Create(Data, 1);
            Directory.CreateDirectory(Path.Combine(Data, "CyvelixRdv"));
            var patients = new PatientBTRModel();
            patients.SetConnectionPath(Data);
            Assert.Equal(StatusBtr.Success, patients.Open());
            // index starts null and goes to the insert by reference; only the returned bool is
            // checked.
            object index = null;
            Assert.True(patients.InsertBTRVRow(new Client_M
            {
                cli = new Cli_M { etCiv = new EtCivil_M { civil = "M.", nom = "MARTIN", prenom = "Paul" }, DateNaissance = new DateTime(1975, 6, 30), cabinet = 1 },
                cliIndx = new CliIndx_M { Patient = new EtCivEx_M { civil = "M.", nom = "MARTIN", prenom = "Paul" }, Payeur = new EtCivEx_M() }
            }, ref index));
            // The table is closed and disposed before the view models open the same folder.
            patients.Close();
            patients.Dispose();

            // The variable is set before any Registry call, so the registry writes land under the
            // temporary root. Both the WOW6432Node key and the plain key get the same Datas value,
            // and the assert confirms PathManager resolves it.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(_root, "registry"));
            Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Cyvelix\Cyvelix", "Datas", Data);
            Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Cyvelix\Cyvelix", "Datas", Data);
            Assert.Equal(Data, PathManager.PathCyvelix);
        }

        public void Dispose()
        {
            // An IOException, such as a file still held open, is swallowed so cleanup cannot fail
            // the run.
            try { Directory.Delete(_root, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// WpfCClient's pages as their view models join them to ManagerDAL: the list of unwanted patients, the appointment
    /// history, the new-version marker of the header.
    /// </summary>
    [Collection("rdv")]
    public class RdvClientTests
    {
        /// <summary>
        /// The parameter is unused; asking for it makes xUnit build the practice before these tests
        /// run.
        /// </summary>
        public RdvClientTests(RdvPractice practice)
        {
        }

        [Fact]
        public void BlackList_PatientFoundByNameIsListedAndRemovedAlone_NewPatientsOptionIsKept()
        {
            PatientManagerNot.SetPatientNot(new Patient { Nom = "MARTIN", Prenom = "Anne" });
            var page = new PatientViewModel();
            // The page loads the practice's patients in the background; the search reads them.
            for (int i = 0; i < 600 && PatientManagerNot.Listpatient?.Count != 1; i++)
                Thread.Sleep(100);
            var search = new FilesystemSuggestionProvider();
            // Two letters give no suggestions; three give exactly one match, the loaded patient
            // MARTIN Paul.
            Assert.Null(search.GetSuggestions("ma"));
            var found = search.GetSuggestions("mar").Cast<Patient>().Single();

            page.SelectedPath = found;
            Assert.True(page.AddPatientNo.CanExecute(page.SelectedPath));
            page.AddPatientNo.Execute(page.SelectedPath);
            // The stored list now holds the pre-stored Anne and the added Paul, and a new view
            // model reads both back.
            Assert.Equal(new[] { "MARTIN Anne", "MARTIN Paul" }, PatientManagerNot.GetPatientNot().Select(p => p.FullName));
            Assert.Equal(2, new PatientViewModel().Listpatient.Count);

            // The last item is Paul; deleting it leaves only Anne, both on the page and in
            // storage.
            page.selectItem = page.Listpatient.Last();
            page.DeletePatientNo.Execute(page.selectItem);
            Assert.Equal("MARTIN Anne", page.Listpatient.Single().FullName);
            Assert.Equal("MARTIN Anne", PatientManagerNot.GetPatientNot().Single().FullName);

            page.checkNewPatient = true;
            // A fresh view model reads the option back as true, so setting it was stored.
            Assert.True(new PatientViewModel().checkNewPatient);
        }

        [Fact]
        public void History_ListsTheBookingsTakenIntoTheDiary_FilteredByPractitioner()
        {
            // Deleting the history file first makes the count exact: three saves give three
            // bookings.
            File.Delete(Path.Combine(PathManager.PathDirectoryJSon, "HistoriqueRDV.json"));
            foreach (string provider in new[] { "2", "1", "2" })
                Assert.True(AppointementManager.SaveAppointement(new Appointments
                {
                    provider = provider, start = "2030-06-03T10:00:00", duration = "00:30",
                    info = new AppointmentInfo { lastname = "DURAND", firstname = "Marc", dateofbirth = "1980-01-01" }
                }));

            var page = new RdvViewModel();
            // The saves used providers "2", "1", "2"; the filter list holds Tous followed by "1"
            // and "2", each once and in order.
            Assert.Equal(new[] { RdvViewModel.Tous, "1", "2" }, page.ListFiltre);
            Assert.Equal(3, page.ListRdv.Count);
            page.Filtre = "2";
            Assert.Equal(new[] { "2", "2" }, page.ListRdv.Select(a => a.provider));
        }

        [Fact]
        public void NewVersionMarker_StaysUntilTheUpdateNoticeIsRead()
        {
            // This holds while no version has yet been stored in the practice's registry; storing
            // the current version clears the marker.
            Assert.True(UpdateManager.IsNewVersion());
            UpdateManager.SetVersionInRegedit(UpdateManager.VersionCurrent.ToString());
            Assert.False(UpdateManager.IsNewVersion());
        }

        [Fact]
        public void ServerInstall_IntoAChosenFolder_LeavesTheServerMarkerThere()
        {
            string folder = Path.Combine(Path.GetTempPath(), "rdv-install-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var installer = new WpfCClient.Install.InstallerCustomActions();
                installer.Context = new System.Configuration.Install.InstallContext();
                // With MyCustomParameter set to "1", the install is expected to write IsServer.txt
                // into the folder named by assemblypath.
                installer.Context.Parameters["assemblypath"] = Path.Combine(folder, "WpfCClient.exe");
                installer.Context.Parameters["MyCustomParameter"] = "1";
                installer.Install(new System.Collections.Hashtable());
                Assert.True(File.Exists(Path.Combine(folder, "IsServer.txt")));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
