/*
 * Shared progress and conflict handling for sync services built on Microsoft Sync Framework simple
 * providers. A derived service attaches the four destination event handlers to each provider
 * around a run and detaches them afterwards. Progress events become StatusArg messages, which
 * ReportStatus fans out to the registered ITaskStatusCallback clients. Derived classes fill
 * _callBackStatus and guard it with _mutex, so a report that arrives while the lock is held
 * elsewhere is skipped. StatusLogCallback is a callback that writes each status line to the log.
 */
namespace CYVORIA.Model
{

    using System.Collections.Generic;
    using CYVORIA.Contract;
    using CYVORIA.Contract.Data;
    using Microsoft.Synchronization;
    using Microsoft.Synchronization.SimpleProviders;
    using Online.Framework;
    public class StatusLogCallback : ITaskStatusCallback
    {
        #region ITaskStatusCallback Members

        /// <summary>
        /// Logs the work name with its completed and total counts, for example "Task X: 3 of 10".
        /// </summary>
        public void OnStatus(StatusArg arg)
        {
            OnlineLog.Info("AG_SYNC", string.Format("Task {0}: {1} of {2}", 
                arg.WorkName, arg.CompletedWork, arg.TotalWork));
        }

        #endregion
    }

	/// <summary>
	/// Derived classes share _mutex with ReportStatus, so their own locked sections also keep
	/// reports out.
	/// </summary>
	public abstract class SyncStatusBase
    {
        #region members
		protected object _mutex = new object();
		/// <summary>
		/// Stays null until a derived class adds the first callback. A callback that throws has its
		/// slot set to null instead of being removed.
		/// </summary>
		protected List<ITaskStatusCallback> _callBackStatus;

        #endregion

		/// <summary>
		/// Attaches the same four handlers to a provider's destination callbacks. A provider
		/// registered twice would raise each event twice.
		/// </summary>
		protected void RegisterCallbacks(SimpleSyncProvider provider)
        {
			provider.DestinationCallbacks.FullEnumerationNeeded +=new System.EventHandler<Microsoft.Synchronization.FullEnumerationNeededEventArgs>(DestinationCallbacks_FullEnumerationNeeded);
			provider.DestinationCallbacks.ItemChangeSkipped += new System.EventHandler<Microsoft.Synchronization.ItemChangeSkippedEventArgs>(DestinationCallbacks_ItemChangeSkipped);
			provider.DestinationCallbacks.ItemConflicting +=new System.EventHandler<Microsoft.Synchronization.ItemConflictingEventArgs>(DestinationCallbacks_ItemConflicting);
			provider.DestinationCallbacks.ProgressChanged +=new System.EventHandler<Microsoft.Synchronization.SyncStagedProgressEventArgs>(DestinationCallbacks_ProgressChanged);
        }

		/// <summary>
		/// Detaches works with new delegate instances because delegates compare equal by target and
		/// method.
		/// </summary>
		protected void UnRegisterCallbacks(SimpleSyncProvider provider)
        {
			provider.DestinationCallbacks.FullEnumerationNeeded -= new System.EventHandler<Microsoft.Synchronization.FullEnumerationNeededEventArgs>(DestinationCallbacks_FullEnumerationNeeded);
			provider.DestinationCallbacks.ItemChangeSkipped -= new System.EventHandler<Microsoft.Synchronization.ItemChangeSkippedEventArgs>(DestinationCallbacks_ItemChangeSkipped);
			provider.DestinationCallbacks.ItemConflicting -= new System.EventHandler<Microsoft.Synchronization.ItemConflictingEventArgs>(DestinationCallbacks_ItemConflicting);
			provider.DestinationCallbacks.ProgressChanged -= new System.EventHandler<Microsoft.Synchronization.SyncStagedProgressEventArgs>(DestinationCallbacks_ProgressChanged);
        }
		#region CallBack

		public void DestinationCallbacks_ProgressChanged(object sender, SyncStagedProgressEventArgs e)
        {
            try
            {
            	// Change detection is not reported. Every other stage becomes a message whose
            	// WorkName joins the runtime type name, the reporting provider and the stage.
            	if (e.Stage != SessionProgressStage.DetectingChanges)
				{
					var arg = new StatusArg()
                    {
                        Finished = false, 
                        CompletedWork = e.CompletedWork,
                        TotalWork = e.TotalWork,
                        WorkName = GetType().Name + e.ReportingProvider.ToString() + " - " + e.Stage.ToString()
                    };
					ReportStatus(arg);
                }
            }
            catch (System.Exception ex)
            {
                // The exception is logged and swallowed so that a reporting failure never aborts
                // the sync session raising the event.
                OnlineLog.Error("AG_SYNC","SyncStatusBase.DestinationCallbacks_ProgressChanged - Callback unexpected error.", ex);
            }
        }

        /// <summary>
        /// Logs both sides of the conflict, either of which may be null, and always resolves it by
        /// merging.
        /// </summary>
        public void DestinationCallbacks_ItemConflicting(object sender, ItemConflictingEventArgs e)
        {
            OnlineLog.Warning("AG_SYNC", string.Format("SyncService - Event Item conflicting: source data - {0}, ", e.SourceChangeData != null ? e.SourceChangeData.ToString() : null));
            OnlineLog.Warning("AG_SYNC", string.Format("destination data - {0}", e.DestinationChangeData != null ? e.DestinationChangeData.ToString() : null));
            e.SetResolutionAction(ConflictResolutionAction.Merge); ;
        }

        /// <summary>
        /// Logs only. The skipped change is not retried here.
        /// </summary>
        public void DestinationCallbacks_ItemChangeSkipped(object sender, ItemChangeSkippedEventArgs e)
        {
            OnlineLog.Warning("AG_SYNC", string.Format("SyncService - Event Item Change Skipped: provider {0}, ", e.ReportingProvider.ToString()));
            OnlineLog.Warning("AG_SYNC", string.Format("stage - {0}, ", e.Stage.ToString()));
            OnlineLog.Warning("AG_SYNC", string.Format("item  - {0} ", e.ItemChange.ItemId.ToString()));
        }

        /// <summary>
        /// Always forces a full enumeration, whatever action the framework proposed, and logs both
        /// the old and the new action.
        /// </summary>
        public void DestinationCallbacks_FullEnumerationNeeded(object sender, FullEnumerationNeededEventArgs e)
        {
            FullEnumerationAction propAction = FullEnumerationAction.FullEnumeration;
            OnlineLog.Warning("AG_SYNC", string.Format("SyncService - Event Full Enumeration Needed: old action {0}, ", e.Action.ToString()));
            OnlineLog.Warning("AG_SYNC", string.Format("new action - {0} ", propAction.ToString()));
            e.Action = propAction;
        }

		#endregion

		/// <summary>
		/// Best effort: TryEnter returns false at once when another thread holds _mutex, and that
		/// message is then dropped rather than queued.
		/// </summary>
		protected void ReportStatus(StatusArg arg)
        {
            if (System.Threading.Monitor.TryEnter(_mutex))
			{
				try
                {
					if (_callBackStatus != null)
					{
						// Walks backwards by index so that a failing entry can be set to null in
						// place without shifting the positions of the others.
						for(int i = _callBackStatus.Count -1;i >= 0;i--)
						{
							var cb = _callBackStatus[i];
							if (cb != null)
							{
								try
								{
									cb.OnStatus(arg);
								}
								catch(System.Exception ex)
								{
									// Later reports skip this null slot.
									_callBackStatus[i] = null;
									OnlineLog.Error("AG_SYNC", "SyncStatusBase.ReportStatus - Callback unexpected error.", ex);
								}
							} 
						} 
					}
				}
				catch(System.Exception ex)
				{
					OnlineLog.Error("AG_SYNC", "SyncStatusBase.ReportStatus - Callback unexpected error.", ex);
				}
				finally
				{
					// The check avoids an exit that the enclosing TryEnter branch would not need
					// anyway.
					if (System.Threading.Monitor.IsEntered(_mutex))
					{
						System.Threading.Monitor.Exit(_mutex);
					}
				}
            }
		}
    }
}
