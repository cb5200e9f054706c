/*
 * Checks that the Checker program starts exactly one booking service and does not start another
 * while one is running. Each test resets the shared Practice fixture, then calls CheckOnce, which
 * runs Checker.exe under mono until it prints "Attente" and then kills it. Services finds the
 * service by its full path among the command lines in /proc. The finally block kills any service
 * that is left, so the next test starts with none.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace ManagerDAL.Tests
{
    /// <summary>
    /// The Checker keeps the booking service running.
    /// </summary>
    [Collection("practice")]
    public class CheckerTests
    {
        /// <summary>
        /// Shared fixture of the "practice" collection; its Bin folder holds both executables.
        /// </summary>
        private readonly Practice _p;

        public CheckerTests(Practice practice)
        {
            _p = practice;
            // xUnit builds a new instance for each test while the fixture lives on, so the reset
            // runs before every test.
            _p.Reset();
        }

        /// <summary>
        /// This full path must equal one whole argument of a command line, so a service started
        /// from another folder does not match.
        /// </summary>
        private string Service => Path.Combine(_p.Bin, "ServiceCyvelixRDV.exe");

        /// <summary>
        /// The processes running this test's booking service (by their command line).
        /// </summary>
        private List<int> Services()
        {
            var ids = new List<int>();
            foreach (string dir in Directory.GetDirectories("/proc"))
            {
                try
                {
                    // cmdline separates its arguments with NUL bytes; under mono the exe path is
                    // an argument, not the program. TryParse skips folders that are not pids, and
                    // processes that exit or can't be read during the scan are ignored.
                    if (int.TryParse(Path.GetFileName(dir), out int id) && File.ReadAllText(Path.Combine(dir, "cmdline")).Split('\0').Contains(Service))
                        ids.Add(id);
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
            return ids;
        }

        private static Process Mono(string exe, string dir)
        {
            return Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"")
            {
                WorkingDirectory = dir, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
            });
        }

        /// <summary>
        /// Runs the Checker's first pass (it prints "Attente" after it) and stops it.
        /// </summary>
        private void CheckOnce()
        {
            Process checker = Mono(Path.Combine(_p.Bin, "Checker.exe"), _p.Bin);
            try
            {
                checker.ErrorDataReceived += (s, e) => { };
                // Error output is drained into an empty handler so the child can't block on a full
                // error pipe while its output is read.
                checker.BeginErrorReadLine();
                string line;
                // If output ends before "Attente", line is null and the assert below fails.
                while ((line = checker.StandardOutput.ReadLine()) != null && line != "Attente") { }
                Assert.Equal("Attente", line);
            }
            finally
            {
                // The service it started holds its output open: no wait for the end of its streams.
                checker.Kill();
                // After Kill, the wait is bounded at 60 seconds.
                checker.WaitForExit(60000);
            }
        }

        [Fact]
        public void TheCheckerStartsTheBookingServiceOnlyWhenItIsNotRunning()
        {
            // Precondition: without it, a service left from earlier would be counted as started by
            // this test.
            Assert.Empty(Services());
            try
            {
                CheckOnce();
                List<int> started = Services();
                Assert.Single(started);

                CheckOnce();
                // A second service, or a restarted one, would change the list of pids.
                Assert.Equal(started, Services());
            }
            finally
            {
                // Runs even after a failed assert, so the empty check of the next test holds.
                foreach (int id in Services())
                {
                    Process service = Process.GetProcessById(id);
                    service.Kill();
                    service.WaitForExit();
                }
            }
        }
    }
}
