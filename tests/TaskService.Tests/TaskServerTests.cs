using System;
using System.IO;
using System.Linq;
using Cyvelix.TaskService;
using Online.Framework;
using Xunit;

namespace TaskService.Tests
{
    public class TaskServerTests
    {
        /// <summary>
        /// The task server as HostTaskLauncherService's self-client drives it, with a plugin put in its Tasks folder after the start:
        /// a refresh finds it and gives it the all-task recurrence; one task's recurrence is set by name.
        /// </summary>
        [Fact]
        public void TasksFoundAfterTheStartRecurAndOneTaskIsSetByName()
        {
            string tasks = Path.Combine(Helpers.Bin, "Tasks");
            string log = Path.Combine(Path.GetTempPath(), "tasklog-" + Guid.NewGuid().ToString("N") + ".log");
            OnlineLog.Logger = new LogManager(log);
            new TaskServer().Release();     // a session whose Initialize never ran, as its finalizer releases it
            var server = new TaskServer();
            try
            {
                server.Initialize();
                server.SetAllTaskRecurring(true, TimeSpan.FromMilliseconds(250));
                Assert.Empty(server.GetRegistredTask(false));

                Helpers.BuildPlugin(Path.Combine(tasks, "SamplePluginTask.dll"));
                Assert.Equal("SamplePluginTask", server.GetRegistredTask(true).Single().UniqueName);
                Helpers.WaitFor(log, "SamplePluginTask every " + TimeSpan.FromMilliseconds(250));
                Helpers.WaitFor(log, "SamplePluginTask run 1");

                Assert.True(server.SetTaskRecurring("SamplePluginTask", true, TimeSpan.FromHours(1)));
                Helpers.WaitFor(log, "SamplePluginTask every " + TimeSpan.FromHours(1));
                // turning the recurrence off neither sets the interval nor claims it was done
                Assert.False(server.SetTaskRecurring("SamplePluginTask", false, TimeSpan.FromMinutes(5)));
                Assert.DoesNotContain("SamplePluginTask every " + TimeSpan.FromMinutes(5), Helpers.Read(log));
                Assert.False(server.SetTaskRecurring("NoSuchTask", true, TimeSpan.FromHours(1)));
            }
            finally
            {
                server.Release();
                Directory.Delete(tasks, true);
            }
            Helpers.WaitFor(log, "SamplePluginTask released");
            ((LogManager)OnlineLog.Logger).Close();
            File.Delete(log);
        }
    }
}
