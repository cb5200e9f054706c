/*
 * Defines the session-based WCF contract clients use to launch tasks, switch recurrence on or off
 * for one task or all of them, and list registered tasks.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Cyvelix.TaskService.Contract.Data;

namespace Cyvelix.TaskService.Contract
{
    /// <summary>
    /// Release is the terminating operation, so the session closes after it and the channel takes
    /// no more calls.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface ITaskServer
    {
        [OperationContract(IsInitiating = true)]
        void Initialize();

        [OperationContract(IsTerminating = true, IsOneWay = true)]
        void Release();

        /// <summary>
        /// One-way, so the caller gets no reply and no fault back from a failed launch.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void Launch(string taskUniqueName, bool bForce);

        [OperationContract(IsOneWay = true)]
        void SetAllTaskRecurring(bool bEnable, TimeSpan timeSpan);

        [OperationContract]
        bool SetTaskRecurring(string taskUniqueName, bool bEnable, TimeSpan timeSpan);

        [OperationContract]
        List<TaskInfo> GetRegistredTask(bool bRefresh);
    }
}
