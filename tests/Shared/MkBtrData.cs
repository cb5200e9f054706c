using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests.Shared
{
    /// <summary>
    /// Makes a practice's data folder with the engine stand-in's own tool (stubs/btrieve/mkbtrdata, copied
    /// beside the test assembly with the schema.txt it reads): every file of the schema, AGENDA01.DAT...
    /// for <c>agendas</c> practitioners, and the zeroed constant files.
    /// </summary>
    public static class MkBtrData
    {
        public static void Create(string folder, int agendas)
        {
            string bin = Path.GetDirectoryName(typeof(MkBtrData).Assembly.Location);
            var psi = new ProcessStartInfo(Path.Combine(bin, "mkbtrdata"), "\"" + folder + "\" " + agendas)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (Process p = Process.Start(psi))
            {
                string err = p.StandardError.ReadToEnd();
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Assert.True(p.ExitCode == 0, "mkbtrdata failed: " + err);
            }
        }
    }
}
