/*
 * Merges two task discoverers, one built on a services finder and one on file discovery, into a
 * single list deduplicated by task Id. Each newly seen task is added and re-raised through this
 * object's TaskFind, and Refresh forwards to each discoverer.
 */
using Cyvelix.TaskService.Model.Discovery;
using System;
using System.Collections.Generic;

namespace Cyvelix.TaskService.Model.Discovery
{
    public class TaskDiscoveryService : ITaskDiscoveryService
    {
        public void Refresh()
        {
            foreach (var oDiscoverer in _discoverers)
            {
                oDiscoverer.Refresh();
            }
        }
        
        public List<IBaseTask> Tasks
        {
            get
            {
                return _tasks;
            }
        }

        /// <summary>
        /// Field initializers for _discoverers and _tasks run before this body, so both lists exist
        /// here. Subscribing first, then replaying held tasks and calling Refresh, means every task
        /// a discoverer holds or finds later reaches the handler.
        /// </summary>
        public TaskDiscoveryService()
        {
            foreach (var oDiscoverer in _discoverers)
            {
                oDiscoverer.TaskFind += TaskDiscoverer_TaskFind;
                foreach (var oTask in oDiscoverer.Tasks ?? new List<IBaseTask>())
                {
                    TaskDiscoverer_TaskFind(oDiscoverer, new TaskEventArgs { Task = oTask });
                }
                oDiscoverer.Refresh();
            }
        }

        ~TaskDiscoveryService()
        {
            for(int i = (_discoverers?.Count ?? 0)-1; i >= 0; --i)
            {
                _discoverers[i] = null;
            }
        }

        private List<ITaskDiscoveryService> _discoverers = new List<ITaskDiscoveryService>() 
        { 
            new SyncServiceTaskDiscoveryService(new SyncServicesFinder()), 
            new PluginTaskDiscoveryService(new FileDiscoveryService()) 
        };

        /// <summary>
        /// A task whose Info.Id is already in _tasks is dropped without raising TaskFind, so a task
        /// that is replayed and then found again by Refresh appears only once.
        /// </summary>
        private void TaskDiscoverer_TaskFind(object sender, TaskEventArgs e)
        {
            var task = e.Task;
            if(!_tasks.Exists(t => { return t.Info.Id == task.Info.Id; }))
            {
                _tasks.Add(task);
                TaskFind?.Invoke(this, new TaskEventArgs { Task = task });
            }
        }

        List<IBaseTask> _tasks = new List<IBaseTask>();

        public event EventHandler<TaskEventArgs> TaskFind;
    }
}
