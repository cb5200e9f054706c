using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Business.Data.BTR;
using InteropOW_C;
using ManagerDAL.Manager;
using OnlineStubs;
using Tests.Shared;
using Xunit;
using static Tests.Shared.Structs;

// The engine is process-wide and ManagerDAL keeps its paths in static fields: no test runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ManagerDAL.Tests
{
    [CollectionDefinition("practice")]
    public class PracticeCollection : ICollectionFixture<Practice>
    {
    }

    /// <summary>
    /// A practice as the booking site finds it: a data folder made by the engine stand-in's tool
    /// (stubs/btrieve/mkbtrdata) with two practitioners' agendas, the constant files, one patient and
    /// the settings files, named by the registry value that PathManager reads (Mono's registry, kept
    /// under MONO_REGISTRY_PATH); and the online servers on this machine: the stand-ins of
    /// stubs/online, Debian's SMTP (aiosmtpd, into a maildir) and FTP (pyftpdlib) servers.
    /// </summary>
    public sealed class Practice : IDisposable
    {
        /// <summary>
        /// Written as CodeClient into CONST_W2.DAT. The portal and relay paths are keyed by it.
        /// </summary>
        public const string Cabinet = "CAB42";
        /// <summary>
        /// 2030-06-03 is a Monday, far enough ahead that bookings on it are never in the past.
        /// </summary>
        public static readonly DateTime Monday = new DateTime(2030, 6, 3);
        /// <summary>
        /// The INI files use code page 1252 for names such as "Détartrage".
        /// </summary>
        public static readonly Encoding Ansi = Encoding.GetEncoding(1252);

        public string Path { get; }
        public string Json => System.IO.Path.Combine(Path, "CyvelixRdv");
        public string MailDir { get; }
        public string FtpDir { get; }
        public string Bin { get; } = System.IO.Path.GetDirectoryName(typeof(Practice).Assembly.Location);
        public BookingPortal Portal { get; }
        public Relay Relay { get; }
        public SmsService Sms { get; }

        /// <summary>
        /// A fresh folder per fixture, so runs never share files.
        /// </summary>
        private readonly string root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "mdal-" + Guid.NewGuid().ToString("N"));
        private readonly List<Process> servers = new List<Process>();

        public Practice()
        {
            Path = System.IO.Path.Combine(root, "datas");
            MailDir = System.IO.Path.Combine(root, "mail");
            FtpDir = System.IO.Path.Combine(root, "ftp");
            Directory.CreateDirectory(FtpDir);
            MkBtrData.Create(Path, 2);
            Constants();
            string agenda = "[Agenda]\r\nNb fauteuil=1\r\nLundi=8h00, Ouvert, 12h00, 14h00, Ouvert, 18h00\r\nMardi=8h00, Ouvert, 12h00, 14h00, Ouvert, 18h00\r\n" +
                            "Rouge=Urgence,30\r\nBleu=Détartrage,45\r\n[SMS]\r\nsmsconfig=1\r\n";
            File.WriteAllText(this["CABINET1.INI"], agenda, Ansi);
            // Practitioner 2 has no SMS configuration, and MessageTests expects its SmsManager to
            // be inactive.
            File.WriteAllText(this["CABINET2.INI"], agenda.Replace("smsconfig=1", "smsconfig=0"), Ansi);
            AddPatient("MARTIN", "Paul", 1);

            // This must be set before the first registry access, so Mono keeps its registry under
            // root.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", System.IO.Path.Combine(root, "registry"));
            // The value is written under both registry views, so PathManager finds it whichever
            // one it reads.
            Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Cyvelix\Cyvelix", "Datas", Path);
            Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Cyvelix\Cyvelix", "Datas", Path);
            Assert.Equal(Path, PathManager.PathCyvelix);

            // The ports are fixed. Server fails early if one is already taken.
            Portal = new BookingPortal("http://127.0.0.1:18180/");
            Relay = new Relay("http://127.0.0.1:18181/");
            Sms = new SmsService("http://127.0.0.1:18183/ClientSMS");
            Portal.Start();
            Relay.Start();
            Sms.Start();
            Server("-m aiosmtpd -n -l 127.0.0.1:18025 -c aiosmtpd.handlers.Mailbox \"" + MailDir + "\"", 18025);
            Server("\"" + System.IO.Path.Combine(Bin, "ftpserver.py") + "\" 127.0.0.1 18021 \"" + FtpDir + "\"", 18021);
        }

        public string this[string file] => System.IO.Path.Combine(Path, file);

        /// <summary>
        /// Back to a practice without its booking-site files, and servers that hold nothing.
        /// </summary>
        public void Reset()
        {
            // The "Old" copy of the JSON folder goes too.
            foreach (string dir in new[] { Json, Json + "Old" })
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            Directory.CreateDirectory(Json);
            // The cached patient lists are dropped so the next read reloads them.
            PatientManagerNot.ListpatientNot = null;
            PatientManagerNot.Listpatient = null;
            lock (Portal) { Portal.Practices.Clear(); Portal.Received.Clear(); }
            lock (Relay) { Relay.Actions.Clear(); Relay.Received.Clear(); }
            lock (Sms) { Sms.Destinataires.Clear(); Sms.Envois.Clear(); }
            // Mails(true) returns the file paths rather than their text.
            foreach (string mail in Mails(true)) File.Delete(mail);
        }

        /// <summary>
        /// The mails the SMTP server received, as their raw text.
        /// </summary>
        public List<string> Mails(bool files = false)
        {
            string dir = System.IO.Path.Combine(MailDir, "new");
            // A missing "new" folder means no mail has arrived yet.
            var mails = Directory.Exists(dir) ? Directory.GetFiles(dir).OrderBy(File.GetLastWriteTimeUtc).ToList() : new List<string>();
            return files ? mails : mails.Select(File.ReadAllText).ToList();
        }

        public uint AddPatient(string nom, string prenom, sbyte isSms)
        {
            var patients = new PatientBTRModel();
            patients.SetConnectionPath(Path);
            Assert.Equal(StatusBtr.Success, patients.Open());
            try
            {
                object index = null;
                Assert.True(patients.InsertBTRVRow(new Client_M
                {
                    cli = new Cli_M { etCiv = new EtCivil_M { civil = "M.", nom = nom, prenom = prenom }, telPers = "0102030405", DateNaissance = new DateTime(1975, 6, 30), IsSMS = isSms, cabinet = 1 },
                    cliIndx = new CliIndx_M { Patient = new EtCivEx_M { civil = "M.", nom = nom, prenom = prenom }, Payeur = new EtCivEx_M(), NumTel1 = "0601020304" }
                }, ref index));
                // The insert returns the new patient's fiche number through index.
                return (uint)index;
            }
            finally { patients.Close(); patients.Dispose(); }
        }

        /// <summary>
        /// The appointments of a practitioner's diary on a day: "HH:mm name firstname colours fiche".
        /// </summary>
        public List<string> Diary(int practitioner, DateTime day)
        {
            var agenda = new AdvanceAgendaBaseModel();
            agenda.SetConnectionPath(Path, practitioner);
            Assert.Equal(StatusBtr.B_NO_ERROR, agenda.Open(OpenModeBtr.Normal));
            try
            {
                // The day's row is found by the engine's day number. A missing row gives an empty
                // list, and empty slots are skipped.
                var row = agenda.GetBTRVRow(InteropOWUtils_C.DateTimeToDay(day)) as AGENDA_M;
                return (row?.RDV ?? new List<RV_AGENDA_M>()).Where(r => !string.IsNullOrEmpty(r.nom))
                    .Select(r => string.Format("{0:HH:mm} {1} {2} {3} {4}", r.Hour, r.nom, r.prenom, r.Colors, r.Fiche)).ToList();
            }
            finally { agenda.Close(); agenda.Dispose(); }
        }

        private unsafe void Constants()
        {
            var w = new CONST_W();
            w.ParamCommun.NombreCabinets = 2;
            // ParamCabinet is read as an array of PRATICIEN, one per cabinet; index 0 is
            // practitioner 1.
            PRATICIEN* prat = (PRATICIEN*)w.ParamCabinet;
            // The lengths are the sizes of the character fields.
            InteropOWUtils_C.SetCharsFromString(prat[0].nom, 80, "Dr Lefèvre");
            InteropOWUtils_C.SetCharsFromString(prat[0].titres, 160, "Chirurgien-dentiste");
            InteropOWUtils_C.SetCharsFromString(prat[0].teleph, 32, "0381000000");
            InteropOWUtils_C.SetCharsFromString(prat[1].nom, 80, "Dr Roux");
            // The struct's raw bytes become the constants file.
            File.WriteAllBytes(this["CONST_W.DAT"], Bytes(&w, sizeof(CONST_W)));
            var w2 = new CONST_W2();
            w2.ParamCommun.NombreCabinets = 2;
            InteropOWUtils_C.SetCharsFromString(w2.ParamCommun.CodeClient, 16, Cabinet);
            InteropOWUtils_C.SetCharsFromString(w2.ParamCommun.Adresse, 80, "1 place du Marché");
            InteropOWUtils_C.SetCharsFromString(w2.ParamCommun.CodePostal, 10, "25000");
            InteropOWUtils_C.SetCharsFromString(w2.ParamCommun.Ville, 80, "Besançon");
            CABIDENT* id = (CABIDENT*)w2.ParamCabinet;
            InteropOWUtils_C.SetCharsFromString(id[0].Nom, 80, "LEFÈVRE");
            InteropOWUtils_C.SetCharsFromString(id[0].Email, 128, "dr@cab.example");
            File.WriteAllBytes(this["CONST_W2.DAT"], Bytes(&w2, sizeof(CONST_W2)));
        }

        /// <summary>
        /// Starts a Debian server (python3 module) and waits until its port answers.
        /// </summary>
        private void Server(string args, int port)
        {
            // If the port already answers, a stray server would receive this fixture's traffic.
            Assert.False(Answers(port), "port " + port + " is already taken");
            var psi = new ProcessStartInfo("/usr/bin/python3", args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            var process = Process.Start(psi);
            // The output is drained so the server never blocks on a full pipe.
            process.OutputDataReceived += (s, e) => { };
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            servers.Add(process);
            Until(() =>
            {
                // A server that exited fails at once instead of waiting out the minute.
                Assert.False(process.HasExited, "python3 " + args + " exited");
                return Answers(port);
            }, "python3 " + args);
        }

        private static bool Answers(int port)
        {
            try { using (new TcpClient("127.0.0.1", port)) return true; }
            catch (SocketException) { return false; }
        }

        /// <summary>
        /// Waits for a condition that another process or thread brings about (a minute at most).
        /// </summary>
        public static void Until(Func<bool> condition, string what)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                // Polls every 100 ms and fails after one minute.
                Assert.True(watch.Elapsed < TimeSpan.FromMinutes(1), "timed out waiting for " + what);
                System.Threading.Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            Portal.Dispose();
            Relay.Dispose();
            Sms.Dispose();
            foreach (Process p in servers)
            {
                // Errors from servers that are already gone are ignored, so the remaining ones are
                // still stopped.
                try { if (!p.HasExited) p.Kill(); p.WaitForExit(); } catch (Exception) { }
            }
            // The folder is deleted on a best-effort basis; an IOException leaves it behind.
            try { Directory.Delete(root, true); } catch (IOException) { }
        }
    }
}
