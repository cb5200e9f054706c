using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using Cyvelix.TaskService;
using Cyvelix.TaskService.Contract;
using HostTaskLauncherService.Model;
using Online.Framework;
using Xunit;

namespace TaskService.Tests
{
    public class HostTaskLauncherTests
    {
        /// <summary>
        /// HostTaskLauncherService started as the README says, from a copy of its program folder with a plugin task in Tasks: the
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

        /// <summary>
        /// HostTaskLauncherService's host stopped and then started again by the service manager in the same process: the host
        /// opens again on its endpoint and its self-client connects again and sets the tasks to recur.
        /// </summary>
        [Fact]
        public void StoppedAndStartedAgainItSetsItsTasksToRecurAgain()
        {
            string tasks = Path.Combine(Helpers.Bin, "Tasks");
            string log = Path.Combine(Path.GetTempPath(), "tasklog-" + Guid.NewGuid().ToString("N") + ".log");
            OnlineLog.Logger = new LogManager(log);
            Helpers.BuildPlugin(Path.Combine(tasks, "SamplePluginTask.dll"));
            var host = new ServiceTaskHostModel(typeof(TaskServer));
            host.AddServiceEndpoint(typeof(ITaskServer), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + Helpers.FreePort() + "/TaskLauncherManager");
            MethodInfo onStart = typeof(ServiceTaskHostModel).GetMethod("OnStart", BindingFlags.NonPublic | BindingFlags.Instance);
            MethodInfo onStop = typeof(ServiceTaskHostModel).GetMethod("OnStop", BindingFlags.NonPublic | BindingFlags.Instance);
            // An hour: the task server of the stopped host may keep its task, which must not run in later tests.
            string every = "SamplePluginTask every " + TimeSpan.FromHours(1);
            try
            {
                onStart.Invoke(host, new object[] { new[] { "Delay=3600000" } });
                Helpers.WaitFor(log, every);
                onStop.Invoke(host, null);
                onStart.Invoke(host, new object[] { new[] { "Delay=3600000" } });
                Assert.DoesNotContain("ERROR", Helpers.WaitFor(log, every, 2));
            }
            finally
            {
                host.StopManual();
                Directory.Delete(tasks, true);
            }
            ((LogManager)OnlineLog.Logger).Close();
            File.Delete(log);
        }
    }
}
