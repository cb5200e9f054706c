using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// The engine, BtrNetManager.BtrieveDataPath and BtrNetDALManager.PathBtrieve are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BtrNet.Tests
{
    /// <summary>An empty data folder made by stubs/btrieve/mkbtrdata (2 agendas) in a temp dir.</summary>
    public static class DataFolder
    {
        public static string Create()
        {
            var dir = Path.Combine(Path.GetTempPath(), "btrnet-" + Guid.NewGuid().ToString("N"));
            var psi = new ProcessStartInfo(Path.Combine(StubsDir(), "mkbtrdata"), "\"" + dir + "\" 2")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (var p = Process.Start(psi))
            {
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
            }
            return dir;
        }

        private static string StubsDir()
        {
            for (var d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null; d = d.Parent)
            {
                var s = Path.Combine(d.FullName, "stubs", "btrieve");
                if (File.Exists(Path.Combine(s, "mkbtrdata")))
                    return s;
            }
            throw new FileNotFoundException("stubs/btrieve/mkbtrdata (make -C stubs/btrieve)");
        }
    }
}
