/*
 * Defines task roles: a task exposes its TaskInfo, runs (optionally forced) and releases. A
 * recurring task also takes an interval, and a separate resettable interface reports reset state
 * and stops or starts.
 */
using System;
using Cyvelix.TaskService.Contract.Data;

namespace Cyvelix.TaskService.Model
{
    public interface IBaseTask
    {
        TaskInfo Info { get; }

        void Run(bool bForce = false);

        void Release();
    }

    public interface IRecurringTask : IBaseTask
    {
        void SetTimeSpan(TimeSpan every);
    }

    public interface IResetableTask
    {
        bool NeedToBeReset { get; }
        bool ReadyToRestart { get; }
        void Stop(bool disable = false);
        void Start();
    }
}
