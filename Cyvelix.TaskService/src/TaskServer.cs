/*
 * Hosts the discovered tasks and watches them. Initialize registers every task the discovery
 * service already holds, runs the cabinet config sync once, subscribes to TaskFind for later tasks
 * and starts a 30-second watch timer. Each tick refreshes discovery and, only when every
 * resettable task's Windows service is stopped, starts those marked NeedToBeReset. Launch,
 * SetAllTaskRecurring, SetTaskRecurring and GetRegistredTask let callers run tasks by unique name,
 * set timer intervals and list task info. Release stops the watch and releases every task.
 */
using Cyvelix.TaskService.Contract;
using Cyvelix.TaskService.Contract.Data;
using Cyvelix.TaskService.Model;
using Cyvelix.TaskService.Model.Discovery;
using Online.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace Cyvelix.TaskService
{
    public class TaskServer : ITaskServer
    {
        /// <summary>
        /// Static spin flag taken by the watch tick and by Release. It is separate from SyncTask's
        /// flag of the same name.
        /// </summary>
        private static int syncPoint = 0;

        private Timer _askTimer = new Timer(30000);

        private ITaskDiscoveryService _discovery;

        /// <summary>
        /// The TaskFind handler skips a task whose Info.Id is already registered here.
        /// </summary>
        private List<IBaseTask> _registredTasks = new List<IBaseTask>();

        /// <summary>
        /// When set, tasks registered by Initialize or by TaskFind receive _timeSpanForAllRecuring
        /// as their timer interval.
        /// </summary>
        private bool _bAlltaskRecuring;

        private TimeSpan _timeSpanForAllRecuring = TimeSpan.FromMilliseconds(15000);

        public TaskServer()
        {
        }

        ~TaskServer()
        {
            Release();

            _discovery = null;
        }

        /// <summary>
        /// Registers a newly found task unless its Id is already known, and gives it the shared
        /// interval when all-recurring is on.
        /// </summary>
        private void _discovery_TaskFind(object sender, TaskEventArgs e)
        {
            var task = e.Task;

            if (!_registredTasks.Exists(t => t.Info.Id == task.Info.Id))
            {
                _registredTasks.Add(task);

                var recTask = task as IRecurringTask;
                if (_bAlltaskRecuring && recTask != null)
                {
                    recTask.SetTimeSpan(_timeSpanForAllRecuring);
                }
            }
        }

        public void Initialize()
        {
            // The tasks discovery already holds are added directly, without the Id check the
            // TaskFind handler applies to later ones.
            _discovery = new TaskDiscoveryService();

            foreach (var task in _discovery.Tasks)
            {
                _registredTasks.Add(task);

                if (task.Info.UniqueName == "CabinetConfigSynchroRaiser")
                {
                    task.Run(true);    // Sync cabinetConfig once at launch
                }

                var recTask = task as IRecurringTask;
                if (_bAlltaskRecuring && recTask != null)
                {
                    recTask.SetTimeSpan(_timeSpanForAllRecuring);
                }
            }

            _discovery.TaskFind += _discovery_TaskFind;

            _askTimer.Elapsed += _askTimer_Elapsed;
            // The interval is 30000 ms from the field initializer, so the first watch tick comes
            // 30 seconds after Initialize.
            _askTimer.Start();
        }

        private void StopTimerWithInterLocked()
        {
            _askTimer.Stop();
            while (System.Threading.Interlocked.CompareExchange(ref syncPoint, 1, 0) != 0)
            {
                System.Threading.Thread.Sleep(1);
            }
        }

        /// <summary>
        /// The timer is stopped and the flag taken first, so ticks never overlap and Release waits
        /// for a tick in progress. The finally frees the flag and restarts the timer even when the
        /// check throws.
        /// </summary>
        private void _askTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            StopTimerWithInterLocked();

            try
            {
                _discovery.Refresh();

                // All-or-nothing: one resettable task whose service is not fully stopped blocks
                // every restart. With task A stopped and needing reset and task B still running,
                // nothing starts; once B's service also stops, A is started. Tasks that are not
                // IResetableTask never block.
                bool bAllTaskToBeRestarted = true;
                foreach (var task in _registredTasks)
                {
                    var resetableTask = task as IResetableTask;
                    bAllTaskToBeRestarted &= resetableTask == null || resetableTask.ReadyToRestart;
                }

                if (bAllTaskToBeRestarted)
                {
                    foreach (var task in _registredTasks)
                    {
                        var resetableTask = task as IResetableTask;
                        if (resetableTask != null && resetableTask.ReadyToRestart && resetableTask.NeedToBeReset)
                        {
                            resetableTask.Start();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                OnlineLog.Error("TL_SYNC", "TaskServer - task watch failed.", ex);
            }
            finally
            {
                syncPoint = 0;
                _askTimer.Start();
            }
        }

        public void Release()
        {
            // Waits for a running watch tick to finish, then frees the flag. The watch timer stays
            // stopped because nothing here restarts it, and once the list is cleared
            // GetRegistredTask returns an empty list.
            StopTimerWithInterLocked();

            syncPoint = 0;

            if (_discovery != null)
            {
                _discovery.TaskFind -= _discovery_TaskFind;
            }

            _askTimer.Elapsed -= _askTimer_Elapsed;

            foreach (var task in _registredTasks)
            {
                task.Release();
            }

            _registredTasks.Clear();
        }

        /// <summary>
        /// Looks a task up by UniqueName, taking the first match on a repeated name, and runs it on
        /// the caller's thread. An unknown name does nothing.
        /// </summary>
        public void Launch(string taskKeyName, bool bForce)
        {
            IBaseTask task = _registredTasks.FirstOrDefault(t => t.Info.UniqueName == taskKeyName); 
            if (task != null)
            {
                task.Run(bForce);
            }
        }

        /// <summary>
        /// Stores the flag and span for tasks found later. When enabling, it also applies the span
        /// to every registered recurring task. Disabling affects only tasks found later and leaves
        /// running timers as they are.
        /// </summary>
        public void SetAllTaskRecurring(bool bEnable, TimeSpan timeSpan)
        {
            _bAlltaskRecuring = bEnable;
            _timeSpanForAllRecuring = timeSpan;

            if (bEnable)
            {
                // the tasks already registered by Initialize (plugins are found at once) recur too
                foreach (var recTask in _registredTasks.OfType<IRecurringTask>())
                {
                    recTask.SetTimeSpan(timeSpan);
                }
            }
        }

        /// <summary>
        /// Returns true only if the named task exists, is recurring and bEnable is true. With
        /// bEnable false nothing changes, so a running timer keeps its interval.
        /// </summary>
        public bool SetTaskRecurring(string taskUniqueName, bool bEnable, TimeSpan timeSpan)
        {
            var task = _registredTasks.FirstOrDefault(t => t.Info.UniqueName == taskUniqueName) as IRecurringTask;
            // As for all tasks, only an enabled recurrence sets the interval.
            if (task != null && bEnable)
            {
                task.SetTimeSpan(timeSpan);
                return true;
            }

            return false;
        }

        /// <summary>
        /// With bRefresh set, asks discovery to look again before listing. The result holds each
        /// registered task's Info in registration order.
        /// </summary>
        public List<TaskInfo> GetRegistredTask(bool bRefresh)
        {
            if (bRefresh)
            {
                _discovery.Refresh();
            }

            var list = new List<TaskInfo>();

            foreach (var task in _registredTasks)
            {
                list.Add(task.Info);
            }

            return list;
        }
    }
}
