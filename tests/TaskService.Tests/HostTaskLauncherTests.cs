using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace TaskService.Tests
{
    public class HostTaskLauncherTests
    {
        /// <summary>
        /// 009 started as the README says, from a copy of its program folder with a plugin task in Tasks: the
        /// host opens on net.tcp and connects to itself (Initialize, SetAllTaskRecurring with Delay), the plugin
        /// runs every Delay, and a stop releases it through the self-client's Release.
        /// </summary>
        [Fact]
        public void StartedUnderMonoServiceItRunsAPluginTaskEveryDelayAndReleasesItOnStop()
        {
            string dir = Path.Combine(Path.GetTempPath(), "taskhost-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (string file in Directory.GetFiles(Helpers.Bin).Where(f => f.EndsWith(".dll") || f.EndsWith(".exe") || f.EndsWith(".config")))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            Helpers.BuildPlugin(Path.Combine(dir, "Tasks", "SamplePluginTask.dll"));

            string logs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Cyvelix Software", "CyvelixTaskLauncher");
            Directory.CreateDirectory(logs);
            string[] before = Directory.GetFiles(logs);
            // The README's command: mono-service sends the program to the background and keeps its pid in the lock file.
            string lockFile = Path.Combine(dir, "host.lock");
            var start = new ProcessStartInfo("mono-service", string.Format("-l:{0} -d:{1} HostTaskLauncherService.exe Binding=net.tcp:// Port={2} Delay=300", lockFile, dir, Helpers.FreePort()))
            { UseShellExecute = false };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            Process.Start(start).WaitForExit();
            string log = null;
            try
            {
                for (DateTime end = DateTime.UtcNow.AddMinutes(2); log == null && DateTime.UtcNow < end; Thread.Sleep(50))
                    log = Directory.GetFiles(logs, "CYLATRO - *.log").Except(before).FirstOrDefault();
                Assert.NotNull(log);
                Helpers.WaitFor(log, "SamplePluginTask every " + TimeSpan.FromMilliseconds(300));
                Helpers.WaitFor(log, "SamplePluginTask run 2");
            }
            finally
            {
                if (File.Exists(lockFile))
                    Process.Start("kill", File.ReadAllText(lockFile).Trim()).WaitForExit();
            }
            string content = Helpers.WaitFor(log, "CYLATRO Closed.");
            Directory.Delete(dir, true);
            Assert.Contains("SamplePluginTask released", content);
            Assert.DoesNotContain("ERROR", content);
        }
    }
}
