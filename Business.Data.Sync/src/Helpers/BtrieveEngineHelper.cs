/*
 * Brings up the Btrieve engine for the sync code and shuts it down again. Start first asks
 * BTRBaseModel to initialise the core; only if that fails in a non-interactive session does it
 * look for the engine executable, launch it hidden, and then try the initialisation again. Stop
 * undoes both steps in the reverse order.
 */
using System.Diagnostics;
using System.IO;
using Online.Framework;
using Business.Data.BTR;

namespace Business.Data.Sync.Helpers
{
    public class BtrieveEngineHelper
    {
        #region Private Members

        private Process _batchProcess;
        /// <summary>
        /// True only when this instance launched the engine process itself, so it stays false when
        /// the first core initialisation already succeeded.
        /// </summary>
        private bool _procInitialized;
        private bool _btrvCoreInitialized;

        #endregion

        #region Public Accessors

        /// <summary>
        /// Reports whether this helper launched the engine process, not whether the core is usable.
        /// </summary>
        public bool Initialized
        {
            get
            {
                return _procInitialized && _batchProcess != null;
            }
        }

        #endregion

        public BtrieveEngineHelper(bool bAutoStart = false)
        {
            if (bAutoStart)
            {
                Start();
            }
        }

        /// <summary>
        /// The finalizer also runs Stop, so the core and the process handle are released even if
        /// Stop was never called explicitly.
        /// </summary>
        ~BtrieveEngineHelper()
        {
            Stop();
        }

        /// <summary>
        /// Start Btrieve Engine
        /// </summary>
        public void Start()
        {
            _btrvCoreInitialized = BTRBaseModel.InitBTRVCore();
            if(!_btrvCoreInitialized)
            {
                // An interactive session skips the launch and goes straight to the second
                // initialisation attempt.
                if (System.Environment.UserInteractive == false)
                {
                    string path = ApplicationHelper.CyvelixPrgPath();
                    if (string.IsNullOrEmpty(path))
                    {
                        path = @"C:\juliew\";
                        OnlineLog.Error("AG_SYNC", "BtrieveEngineHelper.Start - Get registry for Prg path failed.");
                    }

                    path = Path.Combine(path, "W32MKDE.EXE");

                    FileInfo info = new FileInfo(path);

                    // If the engine is missing from the configured directory, the application's
                    // base directory is tried next. If it is missing there too, Start throws
                    // below.
                    if (info.Exists == false)
                    {
                        OnlineLog.Error("AG_SYNC", $"BtrieveEngineHelper.Start - Engine {info.FullName} does not exist!");
                        // Try install path...
                        path = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "W32MKDE.EXE");
                    }

                    info = new FileInfo(path);

                    if (!info.Exists)
                    {
                        var ex = new System.Exception("Unable to find btrieve kernel");
                        OnlineLog.Error("AG_SYNC", "BtrieveEngineHelper - Unable to find btrieve kernel", ex);
                        throw ex;
                    }

                    OnlineLog.Info("AG_SYNC", "BtrieveEngineHelper - Btrieve location : " + path);

                    ProcessStartInfo procInf = new ProcessStartInfo(path);
                    procInf.Arguments = "AUTOSTART";
                    procInf.UseShellExecute = false;
                    procInf.ErrorDialog = false;
                    procInf.CreateNoWindow = true;

                    _batchProcess = new Process();
                    _batchProcess.StartInfo = procInf;

                    // Process.Start returns true when a new process was started, and that value
                    // drives Initialized.
                    _procInitialized = _batchProcess.Start();


                    if (_procInitialized)
                    {
                        OnlineLog.Info("BtrieveEngineHelper - Btrieve engine initialized.");
                    }
                }
                // This second attempt runs whether or not a process was launched, and nothing here
                // checks its result.
                _btrvCoreInitialized = BTRBaseModel.InitBTRVCore();
             }
        }

        /// <summary>
        /// Stop Btrieve Engine
        /// </summary>
        public void Stop()
        {
            // The core is ended before the process handle is released, which is the reverse of the
            // order in Start.
            if(_btrvCoreInitialized)
            {
                BTRBaseModel.EndBTRVCore();                         
            }
            _btrvCoreInitialized = false;

            if (_procInitialized && _batchProcess != null)
            {
               // Close frees this object's handle to the process; it does not end the engine
               // process.
               _batchProcess.Close();
                _procInitialized = false;
                _batchProcess = null;
            }
        }
    }
}
