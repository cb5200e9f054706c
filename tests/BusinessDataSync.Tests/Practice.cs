using System;
using System.IO;
using System.Text;
using Cyvelix.Core;
using Microsoft.Win32;
using Tests.Shared;
using Xunit;

// The engine is process-wide (transactions, the shared session flag of the models): no test runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BusinessDataSync.Tests
{
    /// <summary>
    /// A practice's data folder made by the engine stand-in's own tool (stubs/btrieve/mkbtrdata), with
    /// one agenda (AGENDA01.DAT) and its settings file CABINET1.INI, declared as the Cyvelix data
    /// folder in this process's own registry (Mono keeps it in files: MONO_REGISTRY_PATH points them at
    /// a folder of the test run), where the platform-side provider keeps its metadata (Sync\).
    /// </summary>
    public sealed class Practice : IDisposable
    {
        public static readonly Encoding Ansi = Encoding.GetEncoding(1252);
        public static readonly DateTime Monday = new DateTime(2030, 6, 3);
        private static readonly string Run = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "bds-" + Guid.NewGuid().ToString("N"));

        static Practice()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", System.IO.Path.Combine(Run, "registry"));
            AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { Directory.Delete(Run, true); } catch (IOException) { } };
        }

        public string Path { get; }

        public Practice()
        {
            Path = System.IO.Path.Combine(Run, Guid.NewGuid().ToString("N"));
            MkBtrData.Create(Path, 1);
            File.WriteAllText(this["CABINET1.INI"], "[Agenda]\r\nNb fauteuil=2\r\nLundi=8h00, Ouvert, 12h00, 14h00, Ouvert, 18h00\r\n", Ansi);
            Registry("datas", Path);
        }

        public string this[string file] => System.IO.Path.Combine(Path, file);

        /// <summary>Sets (or with null removes) a value of the Cyvelix installation's registry key.</summary>
        public static void Registry(string name, string value)
        {
            using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(Juliew.Registries.KRoot))
            {
                if (value != null) key.SetValue(name, value);
                else key.DeleteValue(name, false);
            }
        }

        public void Dispose()
        {
            Registry("datas", null);
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }
}
