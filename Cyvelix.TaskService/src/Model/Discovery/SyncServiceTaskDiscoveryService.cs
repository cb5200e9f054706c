/*
 * Turns sync services reported by an IServicesFinder into tasks. Each ServiceEvent goes through
 * TaskFactory.TaskFromSyncService, and the task is kept and announced through TaskFind only if no
 * kept task has the same Info.Id. The constructor subscribes before calling Refresh so services
 * reported during construction are not lost. TaskFind handlers attached afterwards can miss those,
 * but the tasks are in Tasks.
 */
using System;
using System.Collections.Generic;
using Cyvelix.TaskService.Contract;
using Cyvelix.TaskService.Model.Factory;

namespace Cyvelix.TaskService.Model.Discovery
{
    public class SyncServiceTaskDiscoveryService : ITaskDiscoveryService
    {
        #region ITaskDiscoveryService Members

        public List<IBaseTask> Tasks { get { return _tasks; } }

        public event EventHandler<TaskEventArgs> TaskFind;

        #endregion ITaskDiscoveryService Members

        private List<IBaseTask> _tasks = new List<IBaseTask>();

        private IServicesFinder _finder;

        public SyncServiceTaskDiscoveryService(IServicesFinder finder)
        {
            _finder = finder;
            _finder.ServiceEvent += new EventHandler<FindServiceEventArgs>(_finder_ServiceEvent);

            Refresh();
        }

        ~SyncServiceTaskDiscoveryService()
        {
            for (int i = Tasks.Count - 1; i >= 0; i--)
            {
                Tasks[i] = null;
            }
        }

        public void Refresh()
        {
            _finder.FindServices();
        }

        private void _finder_ServiceEvent(object sender, FindServiceEventArgs e)
        {
            // The task is built before the duplicate check, and the SyncTask constructor opens its
            // channel, so a repeat service still creates and opens a task that is then not kept.
            var task = TaskFactory.TaskFromSyncService(e.Info);

            if (!_tasks.Exists(t => t.Info.Id == task.Info.Id))
            {
                _tasks.Add(task);

                if (TaskFind != null)
                {
                    TaskFind(this, new TaskEventArgs() { Task = task });
                }
            }
        }
    }
}
