/*
 * Runs a hidden console watchdog that keeps the service executable running, allowing one copy of
 * itself per machine through a named mutex. Main sets up a timestamped log, then starts a worker
 * thread whose loop checks for the service, starts it if absent, and pauses between checks. Main
 * and the worker share a settings object; the stop flag is written and read under its lock. A key
 * press asks the worker to stop, and Main waits for it.
 */
using Cyvelix.Core.Diagnostic;
using ManagerDAL.Manager;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Diagnostics;
using System.IO;
using ManagerDAL;

namespace Checker
{
    class Program
    {
        private static int numberOfPraticien = 0;
        private static readonly object Locker = new object();
        private static Mutex mutex;

        [DllImport("kernel32.dll")]
        static extern IntPtr GetConsoleWindow();

        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        const int SW_HIDE = 0;
        const int SW_SHOW = 5;

        /// <summary>
        /// OpenExisting succeeding means another process already created the mutex, so the result
        /// is false; when it throws, this process creates and owns the mutex and keeps it in a
        /// static field.
        /// </summary>
        private static bool IsSingleInstance()
        {
            try
            {
                Mutex.OpenExisting("CheckerCyvelixRDV");
            }
            catch
            {
                mutex = new Mutex(true, "CheckerCyvelixRDV");
                return true;
            }

            return false;
        }

        static void Main(string[] args)
        {
            ShowWindow(GetConsoleWindow(), SW_HIDE);
	    // The start time in the file name gives each run its own log file.
	    CyvelixLog.Logger = new LogManager(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Cyvelix Software\CyvelixRDV\Log\Checker_" + DateTime.Now.ToString("yyyy_MM_dd__HH_mm_ss") + ".log", false, true);
            if (!IsSingleInstance())
            {
                CyvelixLog.Warning("Plusieurs instance du service on été détecté");
                Environment.Exit(0);
            }

            // The worker pauses 20000 ms, or 20 seconds, between checks.
            MyProcessSettings sett = new MyProcessSettings() { PauseTimeout_ms = 20000, UseLocker = Locker, Stop = false  };
            Thread thread1 = new Thread(new ThreadStart(new MyProcess() { Settings = sett }.Work));
            thread1.Start();

			Console.ReadKey();
			// Stop is set under the lock the worker reads it with, so after a key press Join can
			// wait through a pending check and a full pause.
			lock (Locker)
			{
				sett.Stop = true;
			}
			thread1.Join();
        }

        /// <summary>
        /// Failures while recording the action are logged and not rethrown.
        /// </summary>
        private static void TraceServer(String idCabinet, String action, String description)
        {
            try
            {
                ActionManager.creerAction(idCabinet, action, description);
            }
            catch (Exception e)
            {
				CyvelixLog.Error("Impossible d'intéroger la bdd sur le serveur Web", e);
            }
        }

        public class MyProcess : AProcess
        {
            protected override void Do()
            {
                string filePath = "";
				try
				{
                    // Under Mono the service runs inside a mono-sgen process, so those processes
                    // are kept only when their command line names the executable.
                    Process[] processes = Process.GetProcessesByName("ServiceCyvelixRDV").Concat(Process.GetProcessesByName("mono-sgen").Where(p => RunsProgram(p, "ServiceCyvelixRDV.exe"))).ToArray();
                    if (processes != null && (processes.Count() > 0))
                    {
                        CyvelixLog.Info("Service fonctionnelle");
                    }
                    else if(File.Exists(Path.Combine(Environment.CurrentDirectory, "ServiceCyvelixRDV.exe")))
                    {
                        filePath = Path.Combine(Environment.CurrentDirectory, "ServiceCyvelixRDV.exe");
                        Process.Start(filePath);
                    }
                    else
                    {
                        if (DependManager.IsX64())
                        {
                            filePath = @"C:\Program Files (x86)\Cyvelix Software\Cyvelix.RDV\ServiceCyvelixRDV.exe";
                        }
                        else
                        {
                            filePath = @"C:\Program Files\Cyvelix Software\Cyvelix.RDV\ServiceCyvelixRDV.exe";
                        }
                        Process.Start(filePath);
                    }
                }
                catch (Exception e)
				{
					// filePath is still empty when the failure happens before a path is chosen.
					CyvelixLog.Error("Plantage du checker " + filePath, e);
                }
            }
        }

        /// <summary>
        /// Under Mono a managed program runs in a process named after the runtime (mono-sgen); its
        /// command line names the program.
        /// </summary>
        private static bool RunsProgram(Process process, string program)
        {
            try
            {
                // cmdline holds NUL-separated arguments; comparing only the file name lets a full
                // path such as /opt/app/ServiceCyvelixRDV.exe match.
                return File.ReadAllText("/proc/" + process.Id + "/cmdline").Split('\0').Any(arg => Path.GetFileName(arg) == program);
            }
            catch (Exception)
            {
                // Where the file cannot be read, for example when the process has exited, the
                // process is treated as not running the program.
                return false;
            }
        }

        public abstract class AProcess
        {
            public MyProcessSettings Settings { get; set; }

            private bool stop;

            protected abstract void Do(); //Process here

            /// <summary>
            /// Do runs before the flag is first read, so one check always happens even if Stop was
            /// already set.
            /// </summary>
            public void Work()
            {
                bool stop = false;
                while (!stop)
                {
                    Do();
                    Console.Out.WriteLine("Attente");
                    Thread.Sleep(Settings.PauseTimeout_ms);
                    lock (Settings.UseLocker)
                    {
                        stop = Settings.Stop;
                    }
                }

                Console.Out.WriteLine("Fin de l'exécution du thread");
            }
        }

        public class MyProcessSettings
        {
            public int PauseTimeout_ms { get; set; }
            public object UseLocker { get; set; }
            public bool Stop { get; set; }
        }
    }
}
