/*
 * Support for the task-service tests. It compiles a sample plugin task into a DLL against
 * assemblies in the test output folder, picks a free loopback port, and reads log files that a
 * writer may still hold open. WaitFor polls a log every 50 ms for up to two minutes until a text
 * shows up often enough, so tests check behaviour through log lines. On timeout it fails with the
 * last content it read.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.CSharp;
using Xunit;

// OnlineLog's logger is process-wide: no test runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TaskService.Tests
{
    public static class Helpers
    {
        /// <summary>
        /// This is the folder the test assembly runs from. Plugin references and copied program
        /// files are looked up here.
        /// </summary>
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// A plugin task as the host loads them from its Tasks folder: it recurs on its own timer at the
        /// interval the task server gives it and logs each step through the host's log.
        /// </summary>
        private const string PluginSource = @"
using System;
using Cyvelix.TaskService.Contract.Data;
using Cyvelix.TaskService.Model;
using Online.Framework;

public class SamplePluginTask : IRecurringTask
{
    private readonly System.Timers.Timer _timer = new System.Timers.Timer();
    private int _runs;

    public SamplePluginTask()
    {
        Info = new TaskInfo { Id = new Guid(""0C6E2A51-3B7D-4E0A-9C1F-5D2B8A7E4F10""), UniqueName = ""SamplePluginTask"", Description = ""Sample plugin task"" };
        _timer.Elapsed += (s, e) => Run();
    }

    public TaskInfo Info { get; private set; }
    public void Run(bool bForce = false) { OnlineLog.Info(""TL_SYNC"", ""SamplePluginTask run "" + (++_runs)); }
    public void Release() { _timer.Stop(); OnlineLog.Info(""TL_SYNC"", ""SamplePluginTask released""); }
    public void SetTimeSpan(TimeSpan every) { OnlineLog.Info(""TL_SYNC"", ""SamplePluginTask every "" + every); _timer.Interval = every.TotalMilliseconds; _timer.Start(); }
}";

        public static void BuildPlugin(string path)
        {
            // Makes sure the target folder, such as Tasks, exists before the compiler writes the
            // output assembly there.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // System.dll is left as a bare name for the framework to resolve. The other three
            // references are given full paths under Bin, and the compiled output goes straight to
            // path.
            var options = new CompilerParameters(new[] { "System.dll", "Cyvelix.TaskService.dll", "Online.Framework.dll", "Cyvelix.Core.dll" }
                .Select(a => a == "System.dll" ? a : Path.Combine(Bin, a)).ToArray(), path);
            CompilerResults result = new CSharpCodeProvider().CompileAssemblyFromSource(options, PluginSource);
            // If compilation fails, the assertion message lists every compiler error, one per
            // line.
            Assert.False(result.Errors.HasErrors, string.Join("\n", result.Errors.Cast<CompilerError>()));
        }

        public static int FreePort()
        {
            // Port 0 lets the operating system pick an unused loopback port. The listener is
            // stopped at once so the caller can bind that port itself.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public static string Read(string log)
        {
            // FileShare.ReadWrite | FileShare.Delete lets the log be read while its writer still
            // has it open.
            using (var stream = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        /// <summary>Waits (generously) until the log holds <paramref name="text"/> at least <paramref name="count"/> times.</summary>
        public static string WaitFor(string log, string text, int count = 1)
        {
            string content = "";
            for (DateTime end = DateTime.UtcNow.AddMinutes(2); DateTime.UtcNow < end; Thread.Sleep(50))
            {
                content = File.Exists(log) ? Read(log) : "";
                // Counts occurrences by how many characters removing them deletes. For content
                // "run run" and text "run", 7 minus 1 is 6, and 6 divided by 3 gives 2. The text
                // must not be empty, because its length is the divisor.
                if ((content.Length - content.Replace(text, "").Length) / text.Length >= count)
                    return content;
            }
            // After two minutes the test fails with the text, the count, the log path and the
            // content last read.
            throw new Xunit.Sdk.XunitException(string.Format("\"{0}\" ×{1} not logged in {2}:\n{3}", text, count, log, content));
        }
    }
}
