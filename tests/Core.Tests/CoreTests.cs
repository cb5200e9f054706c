/*
 * Exercises the core library through its public calls: command-line parameter parsing, the chained
 * validation, AES and RSA round trips, string and Uri extensions, registry-based path and service
 * lookup, an HTTP availability check against a local listener, and two registration programs run
 * as child processes. The static constructor points the registry at a per-run folder before any
 * test instance exists. The registry test removes its key in a finally block, so its values do not
 * outlive it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Cyvelix.Core;
using Cyvelix.Core.Application.ParamParser;
using Cyvelix.Core.Extensions;
using Cyvelix.Core.Net;
using Cyvelix.Core.Security;
using Microsoft.Win32;
using Xunit;

namespace Core.Tests
{
    public class CoreTests
    {
        // Mono keeps the registry in files: the tests use a registry of their own, not the machine's.
        static CoreTests()
        {
            // A fresh GUID per run gives an empty registry folder, so values left by an earlier
            // run cannot satisfy the registry assertions.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "core-tests-registry-" + Guid.NewGuid().ToString("N")));
        }

        [Fact]
        public void StartParametersAreReadAsKeyValuePairsOfTheRequestedType()
        {
            var parser = new ParamsReaderCommandline();
            // Keys are matched without regard to case: "delay" is stored and read back as "Delay"
            // to give 1500.5 as a double. A bare token such as "Debug" with no '=' does not make
            // Extract fail.
            Assert.True(parser.Extract(new[] { "Binding=net.tcp://", "Port=9001", "delay=1500.5", "Debug" }).Result);
            Assert.Equal("net.tcp://", parser.GetValue("Binding", typeof(string)));
            Assert.Equal(9001, parser.GetValue("Port", typeof(int)));
            Assert.Equal(1500.5, parser.GetValue("Delay", typeof(double)));
            // A value that cannot convert to the requested type gives null rather than throwing,
            // as does an absent key such as Service.
            Assert.Null(parser.GetValue("Binding", typeof(int)));
            Assert.Null(parser.GetValue("Service", typeof(string)));
            // Null arguments make Extract report failure through Result instead of throwing.
            Assert.False(new ParamsReaderCommandline().Extract(null).Result);
        }

        [Fact]
        public void ValidationChainCollectsEveryFailedRule()
        {
            // Boundary cases that pass: 0 counts for IsPositive, and a length of 3 meets a minimum
            // of 2. With no failures, ErrorMessage stays null rather than empty.
            Validation ok = Validate.Begin().IsNotNull("x", "a").IsPositive(0, "b").MinLength("abc", 2, "c").Check();
            Assert.Empty(ok.Errors);
            Assert.Null(ok.ErrorMessage);

            // Each failing rule appends one error, named by its last argument, in call order; the
            // chain does not stop at the first failure. The Condition given true over an empty
            // string adds nothing, the one given false over 3 adds "seuil", and the repeated 1
            // makes Unique fail.
            Validation failed = Validate.Begin()
                .IsNotNull<string>(null, "nom")
                .IsStrictlyPositive(0, "age")
                .MaxLength("abcdef", 3, "code")
                .ArrayWithoutNulls(new[] { "a", null }, "liste")
                .Condition("", v => v.Length > 0, true, "ignored")
                .Condition(3, v => v > 5, false, "seuil")
                .Unique(new[] { 1, 2, 1 }, v => v, "ids")
                .Check();
            Assert.Equal(new[] { "nom", "age", "code", "liste", "seuil", "ids" }, failed.Errors.Select(e => e.ArgumentName));
            Assert.Equal("Le champ nom ne peut pas être null", failed.Errors[0].ValidationText);
            // ErrorMessage holds one error per line, joined by the environment's newline with none
            // at the end, so six errors split into exactly six parts.
            Assert.Equal(6, failed.ErrorMessage.Split(new[] { Environment.NewLine }, StringSplitOptions.None).Length);
        }

        [Fact]
        public void EncryptionRoundTrips()
        {
            byte[] key = null, iv = null, stored = null;
            // Code fills the null key and IV passed by ref and returns only the ciphertext.
            byte[] coded = CryptageAESRijndael.Code("mot de passé", ref key, ref iv);
            Assert.Equal(16, key.Length);
            Assert.True(CryptageAESRijndael.CryptePsw("mot de passé", ref stored));
            Assert.Equal("mot de passé", CryptageAESRijndael.Décode(stored));
            // Décode takes one buffer laid out as key, then IV, then ciphertext; the concatenation
            // rebuilds that layout by hand, and CryptePsw's stored bytes are also accepted by it.
            Assert.Equal("mot de passé", CryptageAESRijndael.Décode(key.Concat(iv).Concat(coded).ToArray()));

            Assert.Equal("secret", CryptageRSA.Décode(CryptageRSA.ByteCode("secret")));
            // An empty string gives null rather than an empty byte array.
            Assert.Null(CryptageRSA.ByteCode(string.Empty));
        }

        [Fact]
        public void StringAndUriExtensions()
        {
            // The last part holds the remainder, so five characters in parts of two give ab, cd,
            // e.
            Assert.Equal(new[] { "ab", "cd", "e" }, "abcde".SplitInParts(2));
            // The exception for a size of 0 only surfaces when the sequence is enumerated, hence
            // ToList inside the lambda.
            Assert.Throws<ArgumentException>(() => "abc".SplitInParts(0).ToList());
            Assert.Equal("abc", "abcdef".Truncate(3));
            Assert.Null(((string)null).Truncate(3));
            // Unlike new Uri(baseUri, "/ClientSMS"), which would drop the api segment, Combine
            // keeps the base path and yields a single slash before ClientSMS.
            Assert.Equal("http://host/api/ClientSMS", new Uri("http://host/api/").Combine("/ClientSMS").ToString());
        }

        [Fact]
        public void InstallationPathsAndServicesAreReadFromTheRegistry()
        {
            // CreateSubKey opens the key if it already exists; the values written here are what
            // the readers below find.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Juliew.Registries.KRoot))
            {
                string prg = Path.Combine(Path.GetTempPath(), "prg-" + Guid.NewGuid().ToString("N"));
                key.SetValue("datas", "/srv/datas");
                key.SetValue("prg", prg);
                key.SetValue("JULIEONLINESERVICE", "net.tcp://127.0.0.1:9010/");
                try
                {
                    string path;
                    Assert.True(Juliew.Configuration.ReadDatasPath(out path));
                    Assert.Equal("/srv/datas", path);
                    // Only datas is written, so the local data path lookup returns false.
                    Assert.False(Juliew.Configuration.ReadLocalDatasPath(out path));
                    Assert.Equal("/srv/datas", Online.Framework.ApplicationHelper.CyvelixDataPath());
                    Assert.Equal(prg, Online.Framework.ApplicationHelper.CyvelixPrgPath());
                    Assert.Null(Juliew.JwVer.Get);
                    // The service's value is read as a URI, so port 9010 comes from the written
                    // net.tcp address; a name with no value gives null.
                    Assert.Equal(9010, new ServiceFinder().FindFromCyvelixData("JULIEONLINESERVICE").Uri.Port);
                    Assert.Null(new ServiceFinder().FindFromCyvelixData("NOSUCHSERVICE"));
                }
                finally
                {
                    // Removing the whole key in finally keeps a failed assertion from leaving
                    // values behind; the check after it shows that the data path lookup then
                    // returns null.
                    Registry.LocalMachine.DeleteSubKeyTree(Juliew.Registries.KRoot);
                }
            }
            Assert.Null(Online.Framework.ApplicationHelper.CyvelixDataPath());
        }

        [Fact]
        public void SiteAliveAnswersWhetherTheSiteRespondsOk()
        {
            var listener = new HttpListener();
            // The port is picked at random between 18000 and 18999 to lower the chance of
            // colliding with another listener.
            int port = 18000 + new Random().Next(1000);
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // The thread serves exactly one request, answering 200 for HEAD and 405 for anything
            // else, so the first assert holds only if the checker sends HEAD.
            var server = new Thread(() =>
            {
                HttpListenerContext context = listener.GetContext();
                context.Response.StatusCode = context.Request.HttpMethod == "HEAD" ? 200 : 405;
                context.Response.Close();
            });
            server.Start();
            Assert.True(new WebAvailabilityChecker(new Uri("http://127.0.0.1:" + port + "/")).SiteAlive);
            // Join waits until that single response has been sent before the listener stops; once
            // it has stopped, nothing answers on the port and SiteAlive becomes false.
            server.Join();
            listener.Stop();
            Assert.False(new WebAvailabilityChecker(new Uri("http://127.0.0.1:" + port + "/")).SiteAlive);
        }

        [Fact]
        public void MachineNamesComeInUpperCaseWithTheMachineNameFirst()
        {
            var names = Online.Framework.ApplicationHelper.LocalhostNames().ToList();
            // The machine's own name comes first, uppercased, and every other name is uppercase
            // too.
            Assert.Equal(Environment.MachineName.ToUpper(), names[0]);
            Assert.All(names, n => Assert.Equal(n.ToUpper(), n));
            Assert.True(Cyvelix.Core.Helpers.ApplicationHelper.IsDigitsOnly("0612"));
            Assert.False(Cyvelix.Core.Helpers.ApplicationHelper.IsDigitsOnly("06 12"));
            // A path that is not a mapped drive comes back unchanged.
            Assert.Equal("/srv/datas", Cyvelix.Core.Helpers.ApplicationHelper.GetNetworkPathFromDrive("/srv/datas"));
        }

        [Theory]
        [InlineData("RegJCompoV3Com.exe", "Enregistrement du composant de communication")]
        [InlineData("RegJuliepadCom.exe", "Enregistrement")]
        public void RegistrationProgramsReportWhyTheyCannotRegisterAndFinish(string exe, string banner)
        {
            // The programs run under mono from the test output folder, with input and output
            // redirected.
            var start = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true
            };
            using (Process p = Process.Start(start))
            {
                // Closing stdin at once means any console read gets end of input instead of
                // blocking the test.
                p.StandardInput.Close();
                // Reading all output before WaitForExit keeps the child from stalling on a full
                // pipe buffer.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                // Splitting on '\n' and trimming drops Windows '\r' endings and blank lines. At
                // least three lines means something is reported between the banner and Done.
                string[] lines = output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim()).ToArray();
                Assert.StartsWith(banner, lines[0]);
                Assert.Equal("Done", lines.Last());
                Assert.True(lines.Length >= 3);
            }
        }
    }
}
