/*
 * Wraps one sync service channel as a task the server can run, repeat on a timer and restart. The
 * constructor opens the channel. Each timer tick goes through RunFromTimer, which stops the timer,
 * takes the shared syncPoint flag and a lock on the timer object, calls Run, and restarts the
 * timer. Run recreates a missing channel from Info, reacts to a failed open by stopping the
 * matching Windows service, and synchronizes only if the service answers IsAlive. Start, Stop and
 * ReadyToRestart act on the Windows service named in Info.ServiceName; NeedToBeReset records that
 * a restart is wanted.
 */
using CYVORIA.Contract;
using CYVORIA.Contract.Data;
using System.ServiceModel;
using Online.Framework;
using Cyvelix.TaskService.Contract.Data;
using Cyvelix.TaskService.Helpers;
using System;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using Cyvelix.TaskService.Model.Factory;
using Timer = System.Timers.Timer;

namespace Cyvelix.TaskService.Model
{
    public class SyncTask : IRecurringTask, IBaseTask, IResetableTask
    {
        /// <summary>
        /// Set to null whenever the channel fails or is closed. Run treats null as the signal to
        /// build and open a new one.
        /// </summary>
        private IBaseSyncDataService _sync;

        /// <summary>
        /// Also serves as the lock object for RunFromTimer, Release and SetTimeSpan. It is created
        /// stopped, so nothing recurs until SetTimeSpan starts it.
        /// </summary>
        private Timer _timer = new Timer();

        public SyncTask(IBaseSyncDataService syncService, TaskInfo info)
        {
            if (syncService == null)
            {
                var ex = new Exception("Unable to create a sync task from a Null Sync service Channel.");
                OnlineLog.Error("TL_SYNC", "SyncTask - Contructor failed!", ex);
            }

            Info = info;
            _sync = syncService;

            // Subscribed before any interval is set; ticks begin only once SetTimeSpan starts the
            // timer.
            _timer.Elapsed += _timer_Elapsed;

            _sync.Open(null, null, null);
        }

        ~SyncTask()
        {
            Release();
        }

        /// <summary>
        /// Stops the timer and closes the channel while holding the timer lock, so this waits for a
        /// RunFromTimer run in progress to finish. A close failure is logged and the channel is
        /// dropped anyway. The else branch does the same without locking when there is no timer.
        /// </summary>
        public void Release()
        {
            OnlineLog.Info("TL_SYNC", "Release");
            if (_timer != null)
            {
                Monitor.Enter(_timer);

                OnlineLog.Info("TL_SYNC", string.Format("SyncTask.Release - {0}", _sync));
                _timer.Stop();
                try
                {
                    if (_sync != null)
                    {
                        _sync.Close();
                    }
                }
                catch (Exception ex)
                {
                    OnlineLog.Error("TL_SYNC", "SyncTask.Release -  Unable to close sync task.", ex);
                }
                finally
                {
                    _sync = null;
                    if (Monitor.IsEntered(_timer))
                    {
                        Monitor.Exit(_timer);
                    }
                }
            }
            else
            {
                try
                {
                    if (_sync != null)
                    {
                        _sync.Close();
                    }
                }
                catch (Exception ex)
                {
                    OnlineLog.Error("TL_SYNC", "SyncTask.Release - Notimer Unable to close sync task.", ex);
                }

                _sync = null;
            }
        }

        /// <summary>
        /// Spins with a 1 ms sleep per attempt until it changes syncPoint from 0 to 1. Whoever sets
        /// the flag must write 0 back later, as RunFromTimer's finally does, or every later caller
        /// keeps spinning.
        /// </summary>
        private void StopTimerWithInterLocked()
        {
            _timer.Stop();
            while (Interlocked.CompareExchange(ref syncPoint, 1, 0) != 0)
            {
                Thread.Sleep(1);
            }
        }

        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            RunFromTimer();
        }

        /// <summary>
        /// Static, so the flag is shared by every SyncTask in the process. Only one task's timer
        /// run proceeds at a time, and the others wait in StopTimerWithInterLocked.
        /// </summary>
        private static int syncPoint = 0;

        #region IBaseTask Members

        public TaskInfo Info { get; private set; }

        /// <summary>
        /// The timer is stopped before the flag is taken so no new tick starts while this one runs.
        /// TryEnter does not wait: if Release or SetTimeSpan holds the lock, Run is skipped.
        /// </summary>
        public void RunFromTimer(bool bForce = false)
        {
            StopTimerWithInterLocked();
            if (Monitor.TryEnter(_timer))
            {
                try
                {
                    Run(bForce);
                }
                catch (Exception ex)
                {
                    OnlineLog.Error("TL_SYNC", "SyncTask.RunFromTimer - unexpected error during sync", ex);
                    // Any exception from Run drops the channel, so the next run starts by
                    // rebuilding it.
                    _sync = null;
                }
                finally
                {
                    Monitor.Exit(_timer);
                    // The flag is freed before the timer restarts, which lets the next waiting
                    // task proceed.
                    syncPoint = 0;

                    _timer.Start();
                }
            }
        }

        /// <summary>
        /// Stops the matching Windows service unless it is already stopped or stopping. With
        /// disable set, it also marks the service Disabled so it does not start automatically.
        /// Nothing happens if no service has that name.
        /// </summary>
        public void Stop(bool disable = false)
        {
            // Stop service
            var service = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == Info.ServiceName);
            if (service != null)
            {
                if (service.Status != ServiceControllerStatus.Stopped && service.Status != ServiceControllerStatus.StopPending)
                {
                    service.Stop();
                }

                if (disable)
                {
                    ServiceHelper.ChangeStartMode(service, ServiceStartMode.Disabled);
                }

                OnlineLog.Warning("TL_SYNC", string.Format("SyncTask.Stop - {0} Need to be stopped. Disable : {1}.", Info.Description, disable));
            }
        }

        /// <summary>
        /// Starts TokenManager first when it exists and is stopped or stopping, and sets it back to
        /// Automatic only when it had to be started and was Disabled. The task's own service is
        /// then started if stopped and set to Automatic whenever it is Disabled. Only finding that
        /// service clears NeedToBeReset, even if it was already running.
        /// </summary>
        public void Start()
        {
            var services = ServiceController.GetServices();
            // Start dependant service if needed...
            var service = services.FirstOrDefault(s => s.ServiceName == "TokenManager");
            if (service != null)
            {
                if (service.Status == ServiceControllerStatus.Stopped || service.Status == ServiceControllerStatus.StopPending)
                {
                    service.Start();

                    if (service.GetServiceStartMode() == ServiceStartMode.Disabled)
                    {
                        ServiceHelper.ChangeStartMode(service, ServiceStartMode.Automatic);
                    }
                }
            }

            var syncService = services.FirstOrDefault(s => s.ServiceName == Info.ServiceName);
            if (syncService != null)
            {
                if (syncService.Status == ServiceControllerStatus.Stopped || syncService.Status == ServiceControllerStatus.StopPending)
                {
                    syncService.Start();
                }

                if (syncService.GetServiceStartMode() == ServiceStartMode.Disabled)
                {
                    ServiceHelper.ChangeStartMode(syncService, ServiceStartMode.Automatic);
                }

                NeedToBeReset = false;
            }
        }

        public bool NeedToBeReset { get; private set; }

        /// <summary>
        /// True only when the task's service exists and is fully Stopped. StopPending counts as not
        /// ready, and a missing service gives false.
        /// </summary>
        public bool ReadyToRestart
        {
            get
            {
                var service = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == Info.ServiceName);
                return (service != null && service.Status == ServiceControllerStatus.Stopped);
            }
        }

        /// <summary>
        /// A channel is recreated only when none is held. An open result of NotAvailable marks the
        /// task for reset and stops its service, which leaves TaskServer's watch to start it again
        /// later. FailedBadToken stops and disables the service. Any other failure just drops the
        /// channel so the next call tries again.
        /// </summary>
        public void Run(bool bForce = false)
        {
            // try to avoid service unresponsibility
            if (_sync == null)
            {
                try
                {
                    var nfo = Info;
                    _sync = TaskFactory.ChannelFromTaskinfo(ref nfo);
                    var openRet = _sync.Open(null, null, null);
                    if (openRet != OpenReturn.Success)
                    {
                        _sync.Close();
                        _sync = null;
                        if (openRet == OpenReturn.NotAvailable)
                        {
                            NeedToBeReset = true;
                            Stop(false);
                        }
                        if (openRet == OpenReturn.FailedBadToken)
                        {
                            Stop(true);
                        }
                    }
                }
                catch
                {
                    OnlineLog.Error("TL_SYNC", string.Format("SyncTask.Run - {0} unable to create or open task.", Info.Description));
                    _sync = null;
                }
            }

            // IsServiceAlive also drops a channel that does not answer, so a dead service is
            // rebuilt on the next run.
            if (_sync != null && IsServiceAlive())
            {
                _sync.Synchronize();
            }
            else
            {
                OnlineLog.Warning("TL_SYNC", string.Format("SyncTask.Run - {0} seems not alive.", Info.Description));
            }
        }

        /// <summary>
        /// Stops, resets and restarts the timer under the timer lock so the change cannot
        /// interleave with Release or a timer run. The interval is in milliseconds, so 15 seconds
        /// gives 15000. A zero or negative span is rejected by Timer.Interval with an exception,
        /// and the finally still frees the lock.
        /// </summary>
        public void SetTimeSpan(TimeSpan every)
        {
            Monitor.Enter(_timer);

            try
            {
                OnlineLog.Info("TL_SYNC", string.Format("SyncTask.SetTimeSpan - {0} : {1}", _sync, every.ToString()));
                _timer.Stop();
                _timer.Interval = every.TotalMilliseconds;
                _timer.Start();
            }
            finally
            {
                if (Monitor.IsEntered(_timer))
                {
                    Monitor.Exit(_timer);
                }
            }
        }

        #endregion IBaseTask Members

        #region IResetableTask Members

        /// <summary>
        /// Returns true only when the channel answers IsAlive. A false answer closes the channel
        /// and an exception is logged; in both cases the channel is then set to null so Run
        /// rebuilds it. A null channel throws inside the try and is handled as a failure.
        /// </summary>
        public bool IsServiceAlive()
        {
            try
            {
                if (_sync.IsAlive())
                {
                    return true;
                }
                else
                {
                    // to perform a force disconnect in order to be able to relaunch the task properly
                    _sync.Close();
                }
            }
            catch (Exception ex)
            {
                OnlineLog.Error("TL_SYNC", "SyncTask.IsServiceAlive - Unable to get access to service.", ex);
            }

            _sync = null;
            return false;
        }

        #endregion IResetableTask Members
    }
}
