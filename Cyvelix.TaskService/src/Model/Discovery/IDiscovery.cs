/*
 * Declares the discovery interfaces: file searching reports results through FileEvent, service
 * finding through ServiceEvent, and task discovery exposes a task list with Refresh and announces
 * tasks through TaskFind.
 */
using System;
using System.Collections.Generic;
using Cyvelix.TaskService.Contract;
using Cyvelix.TaskService.Contract.Data;

namespace Cyvelix.TaskService.Model.Discovery
{
    public interface IFileDiscoveryService
    {
        event EventHandler<FileEventArgs> FileEvent;

        void Search(string strDirectory, string strFilePattern);
    }

    public interface ITaskDiscoveryService
    {
        void Refresh();
        List<IBaseTask> Tasks { get; }

        event EventHandler<TaskEventArgs> TaskFind;
    }

    public interface IServicesFinder
    {
        event EventHandler<FindServiceEventArgs> ServiceEvent;

        void FindServices();
    }
}
