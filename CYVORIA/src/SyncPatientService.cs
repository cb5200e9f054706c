/*
 * Patient synchronization between a local Btrieve data file (PatientBTRModel) and a remote patient
 * data provider service. A single service instance is shared by every session. Open builds both
 * providers once and counts clients, and Close disposes the providers when the last client leaves.
 * Synchronize runs SynchronizeSync on a background task, which drives a bidirectional
 * SyncOrchestrator run and reports start, progress and end through the inherited callbacks. _mutex
 * serializes Open and Close, and _syncInProgress keeps provider creation and disposal from
 * overlapping a running synchronization.
 */
namespace CYVORIA
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using System.Threading.Tasks;
    using Business.Data.BTR;
    using Business.Data.Sync;
    using Business.Data.Sync.Helpers;
    using CYVORIA.Contract;
    using CYVORIA.Contract.Data;
    using CYVORIA.Helpers;
    using Microsoft.Synchronization;
    using Online.Framework;

    using InteropBtr_C=InteropOW_C;

    /// <summary>
    /// Single instance with multiple concurrency: all fields below are shared by concurrent calls,
    /// which is why every provider change happens under a lock.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single,ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class SyncPatientService:Model.SyncStatusBase,IPatientSync
    {
        #region Private members
        /// <summary>
        /// Resolved on the first Open only. Later opens reuse it, including the hard-coded
        /// fallback.
        /// </summary>
        private string _strDataPath;
        private PatientBTRModel _btrPatientProvider;
        private JaSyncProviderServices.IPatientDataProvider _agendaPatientProvider;
        private object _syncInProgress = new object();
        /// <summary>
        /// Count of successful Opens not yet matched by a Close. For example, two Opens give 2, and
        /// the providers survive the first Close and are disposed at the second.
        /// </summary>
        private uint _nClients;
        #endregion


        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public SyncPatientService()
            : base()
        {
            OnlineLog.Info("SyncPatientService Constructor");
        }

        #endregion

        #region Service Members

        
        /// <summary>
        /// Returns Yes when both providers are ready. Each exception type is mapped to an
        /// OpenReturn code, and every failure path disposes and nulls the providers. Returns inside
        /// the try still pass through the finally that releases _mutex.
        /// </summary>
        public OpenReturn Open(string path = null,string login = null,string psw = null)
        {
            System.Threading.Monitor.Enter(_mutex);
            try
            {
                OnlineLog.Info(string.Format("Patient Sync sservice open"));

                // The configured base is concatenated directly, so it must end with a slash. A
                // fixed default address is used when the setting is absent.
                var strUrlSyncData = ProviderUriHelper.GetDataServiceProviderBaseAddress();
                if (string.IsNullOrEmpty(strUrlSyncData))
                {
                    strUrlSyncData = "https://sync.example:43310/PatientProvider.svc";
                }
                else
                {
                    strUrlSyncData += "PatientProvider.svc";
                }
                OnlineLog.Info(string.Format("SyncPatientService.Open - {0}",strUrlSyncData));

                ITaskStatusCallback callBackStatus = null;
                try
                {
                    // Getting the callback channel throws when the binding has no callback
                    // contract. Open then carries on without progress reporting.
                    callBackStatus = OperationContext.Current.GetCallbackChannel<ITaskStatusCallback>();
                }
                catch
                {
                    OnlineLog.Warning("SyncPatientService.Open - No status callback.");
                }

                if (callBackStatus != null)
                {
                    if (_callBackStatus == null)
                        _callBackStatus = new List<ITaskStatusCallback>();

                    // Contains prevents a client that opens twice from receiving every status
                    // twice.
                    if (!_callBackStatus.Contains(callBackStatus))
                        _callBackStatus.Add(callBackStatus);
                }


                // A later client reuses the existing providers and only raises the count.
                // Providers left from a failed authentication are rebuilt because the count is
                // still 0.
                if (_btrPatientProvider != null && _agendaPatientProvider != null && _nClients > 0)
                {
                    _nClients++;
                    return OpenReturn.Yes;
                }

                if (string.IsNullOrEmpty(_strDataPath))
                {
                    _strDataPath = ApplicationHelper.CyvelixDataPath();
                    if (string.IsNullOrEmpty(_strDataPath))
                    {
                        OnlineLog.Error("AG_SYNC","SyncPatientService.Open - Get registry for Data path failed.");
                        _strDataPath = @"C:\juliew\datas\";
                    }
                }

                // Blocks until any running synchronization ends before the providers are replaced.
                System.Threading.Monitor.Enter(_syncInProgress);
                try
                {
                    _btrPatientProvider = new PatientBTRModel();
                    _btrPatientProvider.SetConnectionPath(_strDataPath);

                    // Credentials are used only when both login and psw are non-empty. Otherwise
                    // the provider is built without them.
                    if (!string.IsNullOrEmpty(login) && !string.IsNullOrEmpty(psw))
                    {
                        _agendaPatientProvider = new PatientDataChannelProvider(login, psw, strUrlSyncData);
                    }
                    else
                    {
                        _agendaPatientProvider = new PatientDataChannelProvider(strUrlSyncData);
                    }

                    // On failed authentication the new providers stay assigned, but the count is
                    // not raised, so IsAlive reports false and the next Open rebuilds them.
                    if (_agendaPatientProvider == null || _agendaPatientProvider.IsAuthentified() == false)
                    {
                        OnlineLog.Warning("Unable to Authentify Data Provider Service.");
                        return OpenReturn.No;
                    }
                    // The count is raised only after authentication succeeds.
                    _nClients ++;
                    return OpenReturn.Yes;
                }
                finally
                {
                    if (System.Threading.Monitor.IsEntered(_syncInProgress))
                        System.Threading.Monitor.Exit(_syncInProgress);
                }
            }
            catch (BtrException btrex)
            {
                if (_btrPatientProvider != null)
                    _btrPatientProvider.Dispose();
                _btrPatientProvider = null;
                _agendaPatientProvider = null;
                OnlineLog.Warning(string.Format("SyncPatientService.Open - Btrv error : {0}",btrex.Message));

                // Only these two Btrieve status codes map to NeedRestart. Any other Btrieve error
                // falls through to the final No.
                if (btrex.Code == InteropBtr_C.StatusBtr.RecordManagerInactive || btrex.Code == InteropBtr_C.StatusBtr.TransactionError)
                {
                    return OpenReturn.NeedRestart;
                }
            }
            catch (ArgumentException)
            {
                if (_btrPatientProvider != null)
                    _btrPatientProvider.Dispose();
                _btrPatientProvider = null;
                _agendaPatientProvider = null;
                // An ArgumentException during setup is reported as an identity problem.
                return OpenReturn.BadIdentity;
            }
            catch (PlatformNotSupportedException)
            {
                if (_btrPatientProvider != null)
                    _btrPatientProvider.Dispose();
                _btrPatientProvider = null;
                _agendaPatientProvider = null;
                // PlatformNotSupportedException maps to NeedClose.
                return OpenReturn.NeedClose;
            }
            catch (System.ServiceModel.Security.MessageSecurityException)
            {
                if (_btrPatientProvider != null)
                    _btrPatientProvider.Dispose();
                _btrPatientProvider = null;
                _agendaPatientProvider = null;
                // A message security failure asks the client for credentials through NeedCredit.
                return OpenReturn.NeedCredit;
            }
            catch (Exception ex)
            {
                // Any other exception is logged and ends in No.
                if (_btrPatientProvider != null)
                    _btrPatientProvider.Dispose();
                OnlineLog.Error("SyncPatientService.Open - Unable to open sync service.", ex);
                _btrPatientProvider = null;
                _agendaPatientProvider = null;
            }
            finally
            {
                if (System.Threading.Monitor.IsEntered(_mutex))
                    System.Threading.Monitor.Exit(_mutex);
            }
            return OpenReturn.No;
        }

        /// <summary>
        /// Removes the caller's status callback and decrements the client count, never below zero.
        /// At zero the providers are torn down.
        /// </summary>
        public void Close()
        {
            System.Threading.Monitor.Enter(_mutex);
            try
            {   
                ITaskStatusCallback callBackStatus = null;
                try
                {
                    callBackStatus = OperationContext.Current.GetCallbackChannel<ITaskStatusCallback>();
                }
                catch
                {
                    OnlineLog.Warning("SyncPatientService.Open - No status callback.");
                }
                // Remove compares with the channel obtained for this call. If no channel was
                // obtained, nothing is removed.
                if (callBackStatus != null && _callBackStatus != null)
                {
                    _callBackStatus.Remove(callBackStatus);
                }

				if (_nClients > 0)
                    _nClients--;

				// Reached by the last client, or by a Close with no matching Open. Clearing drops
				// every callback, including those set to null after failures.
				if (_nClients < 1)
                {
                    if (_callBackStatus != null)
                        _callBackStatus.Clear();
 	            	// Waiting for _syncInProgress keeps the Btrieve model from being disposed
 	            	// while SynchronizeSync still uses it.
 	            	System.Threading.Monitor.Enter(_syncInProgress);
                    try
                    {
                        if (_btrPatientProvider != null)
                            _btrPatientProvider.Dispose();
                        _btrPatientProvider = null;
                        _agendaPatientProvider = null;
                        return;
                    }
                    finally
                    {
                        if (System.Threading.Monitor.IsEntered(_syncInProgress))
                            System.Threading.Monitor.Exit(_syncInProgress);                        
                    }        
                }
            }
            finally
            {
                if (System.Threading.Monitor.IsEntered(_mutex))
                    System.Threading.Monitor.Exit(_mutex);
            }    
        }

        /// <summary>
        /// Never throws: an exception from the authentication check is logged and reported as not
        /// alive.
        /// </summary>
        public bool IsAlive()
        {
           try
           {
               return _agendaPatientProvider != null && _agendaPatientProvider.IsAuthentified();
           }
            catch (Exception ex)
            {
                OnlineLog.Error("SyncPatientService.IsAlive - Service is dead!", ex);
                return false;
            }
        }
        /// <summary>
        /// Synchronize
        /// </summary>
        public async Task Synchronize()
        {
            // Runs the blocking synchronization on a thread-pool task. Its bool result is
            // discarded, and the contract declares this call one-way.
            var _ = await Task.Factory.StartNew<bool>(() =>
            {
                return SynchronizeSync();
            });
        }

        /// <summary>
        /// Synchronize all Cyvelix data on current or remote database
        /// </summary>
        /// <returns>Return true if succes otherwise false</returns>
        public bool SynchronizeSync()
        {
            // The start message is sent before waiting on _syncInProgress, so clients see the
            // request even while another run or an Open holds the lock.
            var  status = new StatusArg()
            {
                Finished = false,
                WorkName = "Synchronize Patient..."
            };
            ReportStatus(status);
            // Taken before the try but released in its finally, so every return below frees it.
            System.Threading.Monitor.Enter(_syncInProgress);
            SyncOperationStatistics syncStats = null;
            try
            {
                // Providers are null before a successful Open and after the last Close.
                if (_btrPatientProvider == null || _agendaPatientProvider == null)
                {
                    OnlineLog.Error("SyncPatientService.Synchronise - No provider for synchronisation.");
                    return false;
                }

                // The Btrieve file is opened for each run and closed in the finally. A non-Ok
                // status returns false without syncing.
                if (_btrPatientProvider.Open(InteropBtr_C.OpenModeBtr.Normal) == InteropBtr_C.StatusBtr.Ok)
                {

                    var syncOrchestrator = new SyncOrchestrator();
                    // Create the remote provider (Btrieve provider).
                    var remoteProvider = new BTRBasicSyncProvider(_btrPatientProvider, typeof(JaSyncProviderServices.Contract.Data.PatientDataContract));
                    // Handlers are attached to both providers, so events are reported and
                    // conflicts resolved whichever side is the destination.
                    RegisterCallbacks(remoteProvider);
                    syncOrchestrator.RemoteProvider = remoteProvider;

                    // The remote side of the orchestrator is the Btrieve provider, and the local
                    // side wraps the remote data service.
                    var localProvider = new DataProviderServiceSyncProvider(_agendaPatientProvider);
                    
                    RegisterCallbacks(localProvider);
                    syncOrchestrator.LocalProvider = localProvider;
                    // Set Direction to DownloadAndUpload for bidirectional synchronization
                    syncOrchestrator.Direction = SyncDirectionOrder.DownloadAndUpload;
                    // Blocks until the download and upload passes finish. The returned statistics
                    // feed the report in the finally.
                    syncStats = syncOrchestrator.Synchronize();
                    // Detaching ends the provider event subscriptions to this service once the run
                    // returns.
                    UnRegisterCallbacks(remoteProvider);
                    UnRegisterCallbacks(localProvider);
                    return true;
                }
                return false;
            } 
            catch (Exception e)
            {
                OnlineLog.Error("SyncPatientService.Synchronize - Unable synchronize data.",e);
                return false;
            }
            finally
            {
                // Runs on every path, including the early returns when a provider is missing or
                // opening fails.
                if (_btrPatientProvider != null)
                    _btrPatientProvider.Close();
                string strReport = null;
                // The report is built only when the run returned statistics, one tab-separated
                // line per count, for example "Upload Failed:\t 0\n". Otherwise Report stays null.
                if (syncStats != null)
                {
                    strReport = String.Format("Download Applied:\t {0}\n", syncStats.DownloadChangesApplied);
                    strReport += String.Format("Download Failed:\t {0}\n", syncStats.DownloadChangesFailed);
                    strReport += String.Format("Download Total:\t {0}\n", syncStats.DownloadChangesTotal);
                    strReport += String.Format("Upload Applied:\t {0}\n", syncStats.UploadChangesApplied);
                    strReport += String.Format("Upload Failed:\t {0}\n", syncStats.UploadChangesFailed);
                    strReport += String.Format("Upload Total:\t {0}\n", syncStats.UploadChangesTotal);
                }
                // The lock is released before the final report, so a slow callback does not block
                // the next Open, Close or run.
                System.Threading.Monitor.Exit(_syncInProgress);
                status = new StatusArg()
                {
                    Finished = true,
                    WorkName = "Synchronize Patient Ended.",
                    Report = strReport
                };
                // Sent on every path, success or failure. Finished is true even when the run
                // returned false.
                ReportStatus(status);
            }
        }
        #endregion
    }
}
