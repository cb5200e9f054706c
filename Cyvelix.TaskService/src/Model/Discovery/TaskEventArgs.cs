/*
 * Carries the task just added by a discovery service to TaskFind handlers.
 */
using System;
using Cyvelix.TaskService.Model;

namespace Cyvelix.TaskService.Model.Discovery
{
    public class TaskEventArgs : EventArgs
    {
        public IBaseTask Task { get; set; }
    }
}
