/*
 * Keeps one shared pair of SMS providers, a local Btrieve (BTR) model and a web data channel, and
 * copies SMS records from the first to the second. Open builds and authenticates the pair for the
 * first client and only counts later clients, while Close uncounts them and releases the pair when
 * the last one leaves. SynchronizeSync runs one download-only sync over the whole data path and
 * sends the resulting statistics with the final status. _mutex serializes Open and Close, and
 * _syncInProgress keeps provider setup, teardown and sync runs from overlapping.
 */
namespace CYVORIA
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using System.Threading;
    using System.Threading.Tasks;
    using JaSyncProviderServices;
    using JaSyncProviderServices.Contract.Data;
    using CYVORIA.Contract;
    using CYVORIA.Contract.Data;
    using CYVORIA.Helpers;
    using CYVORIA.Model;
    using Business.Data.BTR;
    using Business.Data.Sync;
    using Business.Data.Sync.Helpers;
    using InteropOW_C;
    using Microsoft.Synchronization;
    using Online.Framework;

    /// <summary>
    /// Sync service implementation.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class SyncSMSService : SyncStatusBase, ISMSSync, IBaseSyncDataService
    {
        /// <summary>
        /// Path for BTR data files.
        /// </summary>
        private string _strDataPath;

        /// <summary>
        /// Ref to the BTR data provider.
        /// </summary>
        private SMSBaseModel _btrSmsProvider;

        /// <summary>
        /// Ref to the SMS Data Provider (needed in synchro).
        /// </summary>
        private ISMSDataProvider _agendaSmsProvider;

        /// <summary>
        /// Date from which data are synchronized.
        /// </summary>
        private DateTime? _sinceWhen;

        /// <summary>
        /// Number of connected clients.
        /// </summary>
        private uint _nClients;

        /// <summary>
        /// Lock held while a synchronization is in progress.
        /// </summary>
        private object _syncInProgress = new object();

        /// <summary>
        /// CTOR.
        /// </summary>
        public SyncSMSService()
        {
            OnlineLog.Info("SyncSMSService Constructor");
        }

        /// <summary>
        /// Open the datasource for the provider.
        /// </summary>
        /// <param name="login">if login is not null or empty, use it instead of using default login password generator.</param>
        /// <param name="psw">if psw is not null or empty, use it instead of using default login password generator.</param>
        /// <returns>TRUE or FALSE in case of failure.</returns>
        public OpenReturn Open(string path = null, string login = null, string psw = null)
        {
            // _mutex, _callBackStatus and ReportStatus come from SyncStatusBase; holding _mutex
            // keeps the client count and callback list consistent between concurrent Open and
            // Close calls.
            Monitor.Enter(_mutex);

            try
            {
                // Keeps one shared pair of SMS providers, a local Btrieve (BTR) model and a web
                // data channel, and copies SMS records from the first to the second. Open builds
                // and authenticates the pair for the first client and only counts later clients,
                // while Close uncounts them and releases the pair when the last one leaves.
                // SynchronizeSync runs one download-only sync over the whole data path and sends
                // the resulting statistics with the final status. _mutex serializes Open and
                // Close, and _syncInProgress keeps provider setup, teardown and sync runs from
                // overlapping.
                OnlineLog.Info("Sms Sync service open");

                //
                // Get web DataProvider base address.
                //
                string strUri = ProviderUriHelper.GetDataServiceProviderBaseAddress();

                if (string.IsNullOrEmpty(strUri))
                {
                    // A fixed fallback endpoint is used when no base address is configured;
                    // otherwise the service name is appended directly to the configured address.
                    strUri = "https://agenda-provider.example:43310/SMSProvider.svc";
                }
                else
                {
                    strUri = strUri + "SMSProvider.svc";
                }

                OnlineLog.Info(string.Format("SyncSMSService.Open - {0}", strUri));

                //
                // We do not care of the return value ....
                //
                ITaskStatusCallback callback = null;

                try
                {
                    // Outside a WCF duplex operation the lookup throws, which is only logged; that
                    // client then gets no status updates.
                    callback = OperationContext.Current.GetCallbackChannel<ITaskStatusCallback>();
                }
                catch
                {
                    OnlineLog.Warning("SyncSMSService.Open - No status callback.");
                }

                if (callback != null)
                {
                    if (_callBackStatus == null)
                    {
                        _callBackStatus = new List<ITaskStatusCallback>();
                    }

                    // A client that opens twice is listed only once.
                    if (!_callBackStatus.Contains(callback))
                    {
                        _callBackStatus.Add(callback);
                    }
                }

                //
                // Already Opened!
                //
                if (_btrSmsProvider != null && _agendaSmsProvider != null && _nClients > 0)
                {
                    // An already open service only counts the extra client, without authenticating
                    // again or using this call's credentials.
                    _nClients++;
                    return OpenReturn.Yes;
                }
                else if (string.IsNullOrEmpty(_strDataPath))
                {
                    // The data path is resolved only on the path that builds new providers and is
                    // then kept, since Close never resets it.
                    _strDataPath = ApplicationHelper.CyvelixDataPath();

                    if (string.IsNullOrEmpty(_strDataPath))
                    {
                        OnlineLog.Error("AG_SYNC", "SyncSMSService.Open - Get registry for Data path failed.");
                        _strDataPath = @"C:\juliew\datas\";
                    }
                }

                // Provider setup runs under the sync lock so a running SynchronizeSync never sees
                // a half-built pair.
                Monitor.Enter(_syncInProgress);

                try
                {
                    _sinceWhen = AgendaSyncSinceWhenHelper.GetAgendaSyncSinceWhen();

                    //
                    // Create my BTR Data SMSl Provider
                    //
                    _btrSmsProvider = new SMSBaseModel();
                    // Unlike the appointment service, the BTR model is bound to its path and start
                    // date here, once per open, with no per-cabinet id.
                    _btrSmsProvider.SetConnectionPath(_strDataPath, _sinceWhen);

                    //
                    // Create my web service SMSl Data Provider
                    //
                    if (!string.IsNullOrEmpty(login) && !string.IsNullOrEmpty(psw))
                    {
                        // Explicit credentials are used only when both login and psw are
                        // non-empty.
                        _agendaSmsProvider = new SmsDataChannelProvider(login, psw, strUri);
                    }
                    else
                    {
                        _agendaSmsProvider = new SmsDataChannelProvider(strUri);
                    }

                    //
                    // Authentify before continue, the PROD version MUST authentify to the provider of each agenda (result from physician login)
                    //
                    if (_agendaSmsProvider == null || !_agendaSmsProvider.IsAuthentified())
                    {
                        // On failed authentication the client is not counted.
                        OnlineLog.Warning("Unable to Authentify Data Provider Service.");
                        return OpenReturn.No;
                    }

                    ((SmsDataChannelProvider)_agendaSmsProvider).DefaultDateTimeForAnchor = _sinceWhen;

                    // The start date is handed to the web channel only after authentication has
                    // succeeded.
                    _nClients++;

                    return OpenReturn.Yes;
                }
                finally
                {
                    if (Monitor.IsEntered(_syncInProgress))
                    {
                        Monitor.Exit(_syncInProgress);
                    }
                }
            }
            catch (BtrException btre)
            {
                // Each failure handler disposes the partly built BTR model and clears both
                // references, so IsAlive reports false and the next Open rebuilds everything.
                if (_btrSmsProvider != null)
                {
                    _btrSmsProvider.Dispose();
                }

                _btrSmsProvider = null;
                _agendaSmsProvider = null;

                OnlineLog.Warning(string.Format("SyncSMSService.Open - Btrv error : {0}", btre.Message));

                // An index-file or missing-path Btrieve status maps to NeedRestart; other Btrieve
                // codes map to No.
                if (btre.Code == StatusBtr.IdxFile || btre.Code == StatusBtr.NoPath)
                {
                    return OpenReturn.NeedRestart;
                }
                else
                {
                    return OpenReturn.No;
                }
            }
            catch (ArgumentException)
            {
                if (_btrSmsProvider != null)
                {
                    _btrSmsProvider.Dispose();
                }

                _btrSmsProvider = null;
                _agendaSmsProvider = null;

                // ArgumentException maps to BadIdentity, PlatformNotSupportedException to
                // NeedClose and a message security failure to NeedCredit.
                return OpenReturn.BadIdentity;
            }
            catch (PlatformNotSupportedException)
            {
                if (_btrSmsProvider != null)
                {
                    _btrSmsProvider.Dispose();
                }

                _btrSmsProvider = null;
                _agendaSmsProvider = null;

                return OpenReturn.NeedClose;
            }
            catch (System.ServiceModel.Security.MessageSecurityException)
            {
                if (_btrSmsProvider != null)
                {
                    _btrSmsProvider.Dispose();
                }

                _btrSmsProvider = null;
                _agendaSmsProvider = null;

                return OpenReturn.NeedCredit;
            }
            catch (Exception ex)
            {
                // Any other exception is logged and falls through to the final No.
                OnlineLog.Error("SyncSMSService.Open - Unable to open sync service.", ex);

                if (_btrSmsProvider != null)
                {
                    _btrSmsProvider.Dispose();
                }

                _btrSmsProvider = null;
                _agendaSmsProvider = null;
            }
            finally
            {
                if (Monitor.IsEntered(_mutex))
                {
                    Monitor.Exit(_mutex);
                }
            }

            return OpenReturn.No;
        }

        /// <summary>
        /// Close the service.
        /// </summary>
        public void Close()
        {
            Monitor.Enter(_mutex);

            try
            {
                ITaskStatusCallback callback = null;

                try
                {
                    callback = OperationContext.Current.GetCallbackChannel<ITaskStatusCallback>();
                }
                catch
                {
                    OnlineLog.Warning("SyncSMSService.Open - No status callback.");
                }

                // The list is null when no Open ever registered a callback.
                if (callback != null && _callBackStatus != null)
                {
                    _callBackStatus.Remove(callback);
                }

                // The unsigned count would wrap from 0 to uint.MaxValue without this guard.
                if (_nClients > 0)
                {
                    _nClients--;
                }

                if (_nClients < 1)
                {
                    // When the last client leaves, every callback is dropped and both providers
                    // are released under the sync lock, so a running sync finishes first. The
                    // callback list may not exist yet.
                    if (_callBackStatus != null)
                    {
                        _callBackStatus.Clear();
                    }

                    Monitor.Enter(_syncInProgress);

                    try
                    {
                        if (_btrSmsProvider != null)
                        {
                            _btrSmsProvider.Dispose();
                        }

                        _btrSmsProvider = null;
                        _agendaSmsProvider = null;
                    }
                    finally
                    {
                        if (Monitor.IsEntered(_syncInProgress))
                        {
                            Monitor.Exit(_syncInProgress);
                        }
                    }
                }
            }
            finally
            {
                if (Monitor.IsEntered(_mutex))
                {
                    Monitor.Exit(_mutex);
                }
            }
        }

        /// <summary>
        /// Detect activity status of the service.
        /// </summary>
        /// <returns>Return TRUE if service is alive.</returns>
        public bool IsAlive()
        {
            // No lock is taken; the result is true only when the web channel exists and reports
            // itself authenticated, and any exception counts as not alive.
            bool bResult = false;

            try
            {
                //
                // Check web DataProvider.
                //
                if (_agendaSmsProvider != null && _agendaSmsProvider.IsAuthentified())
                {
                    bResult = true;
                }
            }
            catch (Exception ex)
            {
                OnlineLog.Error("SyncSMSService.IsAlive - Service is dead!", ex);
            }

            return bResult;
        }

        /// <summary>
        /// Synchroise the databases outside of the service interface (asynchrone).
        /// </summary>
        /// <returns>Useless.</returns>
        public async Task Synchronize()
        {
            // SynchronizeSync runs on a pool thread and its bool result is dropped; progress
            // reaches clients through the status callbacks.
            await Task.Factory.StartNew(() => SynchronizeSync());
        }

        /// <summary>
        /// Synchronise the databases.
        /// </summary>
        /// <returns>Return TRUE if succcess.</returns>
        public bool SynchronizeSync()
        {
            // The start status is sent before waiting on the lock, so a run queued behind another
            // still announces itself.
            ReportStatus(new StatusArg() { Finished = false, WorkName = "Synchronize SMS..." });

            Monitor.Enter(_syncInProgress);
            SyncOperationStatistics stats = null;

            try
            {
                // Returning here still runs the finally, which sends the end status with no
                // report.
                if (_btrSmsProvider == null || _agendaSmsProvider == null)
                {
                    OnlineLog.Error("SyncSMSService.Synchronise - No provider for synchronisation.");
                    return false;
                }

                // The BTR model is opened for this run and closed again in finally.
                if (_btrSmsProvider.Open(OpenModeBtr.Normal) == StatusBtr.Ok)
                {
                    SyncOrchestrator orchestrator = new SyncOrchestrator();

                    //
                    // Create the BTR SMSl SyncAdapter
                    //
                    BTRBasicSyncProvider BTRSyncProvider = new BTRBasicSyncProvider(_btrSmsProvider, typeof(SmsDataContract));
                    // RegisterCallbacks, from SyncStatusBase, hooks each provider into status
                    // reporting for this run.
                    RegisterCallbacks(BTRSyncProvider);
                    orchestrator.RemoteProvider = BTRSyncProvider;

                    //
                    // Create an web service proxy SyncAdapter
                    //
                    DataProviderServiceSyncProvider SMSlSyncProvider = new DataProviderServiceSyncProvider(_agendaSmsProvider);
                    RegisterCallbacks(SMSlSyncProvider);
                    orchestrator.LocalProvider = SMSlSyncProvider;

                    // Download only: changes flow from the practice's Btrieve provider, set as
                    // RemoteProvider, into the web provider, set as LocalProvider.
                    orchestrator.Direction = SyncDirectionOrder.Download;

                    // stats stays null if Synchronize throws, which leaves the report empty.
                    stats = orchestrator.Synchronize();

                    // The providers are unhooked only after a sync that completed; when
                    // Synchronize throws, this step is skipped.
                    UnRegisterCallbacks(BTRSyncProvider);
                    UnRegisterCallbacks(SMSlSyncProvider);

                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, and the method returns false below.
                OnlineLog.Error("SyncSMSService.Synchronize - Unable synchronize data.", ex);
            }
            finally
            {
                if (_btrSmsProvider != null)
                {
                    _btrSmsProvider.Close();
                }

                // The report is local to this run and stays null on failure; the end status
                // carries the same work name whether the run succeeded or not.
                string report = null;

                if (stats != null)
                {
                    report = string.Format("Download Applied:\t {0}\n", stats.DownloadChangesApplied);
                    report += string.Format("Download Failed:\t {0}\n", stats.DownloadChangesFailed);
                    report += string.Format("Download Total:\t {0}\n", stats.DownloadChangesTotal);
                    report += string.Format("Upload Applied:\t {0}\n", stats.UploadChangesApplied);
                    report += string.Format("Upload Failed:\t {0}\n", stats.UploadChangesFailed);
                    report += string.Format("Upload Total:\t {0}\n", stats.UploadChangesTotal);
                }

                // The lock is released before the final status goes out, so callbacks never run
                // while it is held.
                Monitor.Exit(_syncInProgress);

                ReportStatus(new StatusArg() { Finished = true, WorkName = "Synchronize SMS Ended.", Report = report });
            }

            return false;
        }
    }
}
