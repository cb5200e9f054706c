/*
 * Keeps one shared pair of appointment providers and uses them to copy appointments from local
 * Btrieve (BTR) data files to a web data provider, one practitioner cabinet at a time. Open builds
 * and authenticates the providers for the first client and only counts later clients; Close
 * uncounts them and releases the providers when the last one leaves. SynchronizeSync reloads the
 * practitioner list and calls SynchronizeOnlyForPrat for each cabinet number, building the report
 * that goes out with the final status. Two locks cooperate: _mutex serializes Open and Close,
 * while _syncInProgress keeps provider setup, teardown and every sync run from overlapping.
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
    using Business.Data.Helpers;
    using Business.Data.Sync;
    using Business.Data.Sync.Helpers;
    using InteropOW_C;
    using Microsoft.Synchronization;
    using Online.Framework;

    /// <summary>
    /// Sync service implementation.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class SyncRDVService : SyncStatusBase, IAppointementSync, ISyncDataServiceSpecificCabinet, IBaseSyncDataService
    {
        /// <summary>
        /// List of active pratitioners.
        /// </summary>
        private List<Business.Data.Helpers.Praticien> _prats;

        /// <summary>
        /// Path for BTR data files.
        /// </summary>
        private string _strDataPath;

        /// <summary>
        /// Ref to the BTR data provider.
        /// </summary>
        private AdvanceAgendaBaseModel _btrAgendaProvider;

        /// <summary>
        /// Ref to the Agenda Data Provider (needed in synchro).
        /// </summary>
        private IAppointementDataProvider _agendaRdvProvider;

        /// <summary>
        /// Date from which data are synchronized.
        /// </summary>
        private DateTime? _sinceWhen;

        /// <summary>
        /// Number of connected clients.
        /// </summary>
        private uint _nClients;

        /// <summary>
        /// Keep report log "as string".
        /// </summary>
        private string _report;

        /// <summary>
        /// Lock held while a synchronization is in progress.
        /// </summary>
        private object _syncInProgress = new object();

        /// <summary>
        /// CTOR.
        /// </summary>
        public SyncRDVService()
        {
            OnlineLog.Info("SyncRDVService Constructor");
        }

        /// <summary>
        /// Open the datasource for the provider (sync the whole base).
        /// </summary>
        /// <param name="login">if login is not null or empty, use it instead of using default login password generator.</param>
        /// <param name="psw">if psw is not null or empty, use it instead of using default login password generator.</param>
        /// <returns>TRUE or FALSE in case of failure.</returns>
        public OpenReturn Open(string path = null, string login = null, string psw = null)
        {
            // _mutex, _callBackStatus and ReportStatus are not declared in this class, so they
            // come from SyncStatusBase; taking _mutex here and in Close keeps the client count and
            // callback list consistent between concurrent calls.
            Monitor.Enter(_mutex);

            try
            {
                OnlineLog.Info("RDV synchro service Open");

                //
                // Get web DataProvider base address.
                //
                string strUri = ProviderUriHelper.GetDataServiceProviderBaseAddress();

                // When no base address is configured, a fixed fallback endpoint is used; otherwise
                // the service name is appended directly, so the configured address must already
                // end with its path separator.
                if (string.IsNullOrEmpty(strUri))
                {
                    strUri = "https://agenda-provider.example:43310/RDVProvider.svc";
                }
                else
                {
                    strUri = strUri + "RDVProvider.svc";
                }

                OnlineLog.Info(string.Format("SyncRDVService.Open - {0}", strUri));

                //
                // We do not care of the return value ....
                //
                ITaskStatusCallback callback = null;

                // Outside a WCF duplex operation there is no current context or callback channel,
                // so the lookup throws; that is only logged and the client simply gets no status
                // updates.
                try
                {
                    callback = OperationContext.Current.GetCallbackChannel<ITaskStatusCallback>();
                }
                catch
                {
                    OnlineLog.Warning("SyncRDVService.Open - No status callback.");
                }

                if (callback != null)
                {
                    if (_callBackStatus == null)
                    {
                        _callBackStatus = new List<ITaskStatusCallback>();
                    }

                    // The Contains check lists a client that calls Open twice only once.
                    if (!_callBackStatus.Contains(callback))
                    {
                        _callBackStatus.Add(callback);
                    }
                }

                //
                // Already Opened!
                //
                if (_btrAgendaProvider != null && _agendaRdvProvider != null && _nClients > 0)
                {
                    // An already open service only counts the extra client: it does not
                    // authenticate again, and login and psw from this call are ignored.
                    _nClients++;
                    return OpenReturn.Yes;
                }

                // The providers are replaced under the sync lock, so a running
                // SynchronizeOnlyForPrat never sees a half-built pair.
                Monitor.Enter(_syncInProgress);

                try
                {
                    // The start date is read again on each fresh open, so a changed setting takes
                    // effect after all clients close and one reopens.
                    _sinceWhen = AgendaSyncSinceWhenHelper.GetAgendaSyncSinceWhen();

                    // The data path is resolved only once; Close does not reset it, so later opens
                    // reuse the first value.
                    if (string.IsNullOrEmpty(_strDataPath))
                    {
                        _strDataPath = ApplicationHelper.CyvelixDataPath();

                        if (string.IsNullOrEmpty(_strDataPath))
                        {
                            OnlineLog.Error("AG_SYNC", "SyncRDVService.Open - Get registry for Data path failed.");
                            // A fixed default path is used when the lookup fails, and the failure
                            // is logged as an error rather than stopping the open.
                            _strDataPath = @"C:\juliew\datas\";
                        }
                    }

                    //
                    // Create my BTR Data Agenda Provider
                    //
                    _btrAgendaProvider = new AdvanceAgendaBaseModel();

                    //
                    // Create my web service RDV Data Provider (only do it for Cyvelix Provider for now)
                    //
                    if (!string.IsNullOrEmpty(login) && !string.IsNullOrEmpty(psw))
                    {
                        // Explicit credentials are used only when both login and psw are
                        // non-empty; if either is missing the URI-only constructor is used.
                        _agendaRdvProvider = new RdvDataChannelProvider(login, psw, strUri);
                    }
                    else
                    {
                        _agendaRdvProvider = new RdvDataChannelProvider(strUri);
                    }

                    //
                    // Authentify before continue, the PROD version MUST authentify to the provider of each agenda (result from physician login)
                    //
                    if (_agendaRdvProvider == null || !_agendaRdvProvider.IsAuthentified())
                    {
                        // On failed authentication the client is not counted, so Close from this
                        // client finds nothing to release.
                        OnlineLog.Warning("Unable to Authentify Data Provider Service.");
                        return OpenReturn.No;
                    }

                    // The first successful client brings the count from 0 to 1, which enables the
                    // already-open shortcut for later callers.
                    _nClients++;

                    return OpenReturn.Yes;
                }
                finally
                {
                    // This inner finally runs before any outer catch, so the sync lock is already
                    // released when the cleanup handlers run.
                    if (Monitor.IsEntered(_syncInProgress))
                    {
                        Monitor.Exit(_syncInProgress);
                    }
                }
            }
            catch (BtrException btre)
            {
                // Each failure handler disposes the partly built BTR provider and clears both
                // references, so IsAlive reports false and the next Open starts from scratch.
                if (_btrAgendaProvider != null)
                {
                    _btrAgendaProvider.Dispose();
                }

                _btrAgendaProvider = null;
                _agendaRdvProvider = null;

                OnlineLog.Warning(string.Format("SyncRDVService.Open - Btrv error : {0}", btre.Message));

                // An index-file or missing-path Btrieve status maps to NeedRestart; any other
                // Btrieve code maps to No.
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
                if (_btrAgendaProvider != null)
                {
                    _btrAgendaProvider.Dispose();
                }

                _btrAgendaProvider = null;
                _agendaRdvProvider = null;

                // An ArgumentException during setup is reported to the client as a bad identity.
                return OpenReturn.BadIdentity;
            }
            catch (PlatformNotSupportedException)
            {
                if (_btrAgendaProvider != null)
                {
                    _btrAgendaProvider.Dispose();
                }

                _btrAgendaProvider = null;
                _agendaRdvProvider = null;

                // PlatformNotSupportedException maps to NeedClose.
                return OpenReturn.NeedClose;
            }
            catch (System.ServiceModel.Security.MessageSecurityException)
            {
                if (_btrAgendaProvider != null)
                {
                    _btrAgendaProvider.Dispose();
                }

                _btrAgendaProvider = null;
                _agendaRdvProvider = null;

                // A WCF message security failure maps to NeedCredit.
                return OpenReturn.NeedCredit;
            }
            catch (Exception ex)
            {
                // Any other exception is logged and falls through to the final No below.
                OnlineLog.Error("SyncRDVService.Open - Unable to open sync service.", ex);

                if (_btrAgendaProvider != null)
                {
                    _btrAgendaProvider.Dispose();
                }

                _btrAgendaProvider = null;
                _agendaRdvProvider = null;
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
                    // As in Open, a missing callback channel is only logged.
                    callback = OperationContext.Current.GetCallbackChannel<ITaskStatusCallback>();
                }
                catch
                {
                    OnlineLog.Warning("SyncRDVService.Close - No status callback.");
                }

                // The list is null when no Open ever registered a callback.
                if (callback != null && _callBackStatus != null)
                {
                    _callBackStatus.Remove(callback);
                }

                // _nClients is unsigned, so without this guard a Close with no matching Open would
                // wrap 0 to uint.MaxValue and the providers would never be released.
                if (_nClients > 0)
                {
                    _nClients--;
                }

                // When the last client leaves, every callback is dropped and the providers are
                // released under the sync lock. The callback list may not exist yet.
                if (_nClients < 1)
                {
                    if (_callBackStatus != null)
                    {
                        _callBackStatus.Clear();
                    }

                    // Waiting for the sync lock lets a sync in progress finish before its
                    // providers are disposed.
                    Monitor.Enter(_syncInProgress);

                    try
                    {
                        if (_btrAgendaProvider != null)
                        {
                            _btrAgendaProvider.Dispose();
                        }

                        _btrAgendaProvider = null;
                        _agendaRdvProvider = null;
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
            // No lock is taken; the result is true only when the web provider exists and reports
            // itself authenticated, and any exception from that check counts as not alive.
            bool bResult = false;

            try
            {
                //
                // Check web DataProvider.
                //
                if (_agendaRdvProvider != null && _agendaRdvProvider.IsAuthentified())
                {
                    bResult = true;
                }
            }
            catch (Exception ex)
            {
                OnlineLog.Error("SyncRDVService.IsAlive - Service is dead!", ex);
            }

            return bResult;
        }

        /// <summary>
        /// Synchronize the databases outside of the service interface (asynchrone).
        /// </summary>
        /// <returns>Useless.</returns>
        public async Task Synchronize()
        {
            // SynchronizeSync runs on a pool thread and its bool result is dropped; callers follow
            // progress through the status callbacks.
            await Task.Factory.StartNew(() => SynchronizeSync());
        }

        /// <summary>
        /// Synchronize the databases for all users.
        /// </summary>
        /// <returns>Return TRUE if succcess.</returns>
        public bool SynchronizeSync()
        {
            // The start status is sent before waiting on the lock, so a run queued behind another
            // still announces itself.
            ReportStatus(new StatusArg() { Finished = false, WorkName = "Synchronize Appointements..." });

            Monitor.Enter(_syncInProgress);
            // The report is reset on every run and then filled per cabinet by
            // SynchronizeOnlyForPrat.
            _report = String.Empty;
            bool bRet = false;

            try
            {
                int n = 0;

                // The practitioner list is reloaded on every run, so practitioners added later are
                // seen without restarting the service.
                _prats = ConstHelper.AllPraticien(_strDataPath);

                if (_prats != null)
                {
                    // A null list leaves n at 0, so the run reports failure without touching any
                    // cabinet.
                    n = _prats.Count;
                }

                //
                // No praticien at all, nothing to do.
                //
                if (n > 0)
                {
                    bRet = true;

                    // Cabinets are numbered from 1 to the practitioner count; with 3 practitioners
                    // the ids 1, 2 and 3 are synced. The &= operator does not short-circuit, so
                    // one failed cabinet makes the result false but later cabinets are still
                    // synced.
                    for (int i = 1; i <= n; ++i)
                    {
                        bRet &= SynchronizeOnlyForPrat(i);
                    }
                }

                return bRet;
            }
            finally
            {
                // The lock is released before the final status goes out, so callbacks never run
                // while it is held.
                Monitor.Exit(_syncInProgress);

                // The run counts as failed when there were no practitioners or when any cabinet
                // failed.
                if (bRet == false)
                {
                    ReportStatus(new StatusArg() { Finished = true, WorkName = "Synchronize Appointements Failed.", Report = _report });
                }
                else
                {
                    ReportStatus(new StatusArg() { Finished = true, WorkName = "Synchronize Appointements Ended.", Report = _report });
                }
            }
        }

        /// <summary>
        /// Synchronise the databases.
        /// </summary>
        /// <param name="nCyvelixDoctorCabId">Doctor database custom cabinet id.</param>
        /// <returns>Return TRUE if succcess.</returns>
        public bool SynchronizeOnlyForPrat(int nCyvelixDoctorCabId)
        {
            // Monitor locks are reentrant: when called from SynchronizeSync this thread already
            // holds the lock, and the Exit in finally only undoes this nested enter.
            Monitor.Enter(_syncInProgress);
            SyncOperationStatistics stats = null;

            try
            {
                // Returning here still runs the finally, which skips Close because the BTR
                // provider is null.
                if (_btrAgendaProvider == null || _agendaRdvProvider == null)
                {
                    OnlineLog.Error("SyncRDVService.Synchronise - No provider for synchronisation.");
                    return false;
                }

                // The one shared BTR provider is pointed at this cabinet's data before it is
                // opened, so cabinets are processed strictly one after another.
                _btrAgendaProvider.SetConnectionPath(_strDataPath, nCyvelixDoctorCabId, _sinceWhen);

                // The BTR files are opened for this cabinet only and closed again in finally,
                // whether the sync succeeds or not.
                if (_btrAgendaProvider.Open(OpenModeBtr.Normal) == StatusBtr.Ok)
                {
                    SyncOrchestrator orchestrator = new SyncOrchestrator();

                    //
                    // Create the BTR RDVl SyncAdapter
                    //
                    BTRBasicSyncProvider BTRSyncProvider = new BTRBasicSyncProvider(_btrAgendaProvider, typeof(Appointement));
                    // RegisterCallbacks comes from SyncStatusBase and hooks this provider into its
                    // status reporting.
                    RegisterCallbacks(BTRSyncProvider);
                    // The BTR provider is the remote side; with Download direction below, changes
                    // flow from the BTR data into the web provider set as local.
                    orchestrator.RemoteProvider = BTRSyncProvider;

                    //
                    // Create an web service proxy SyncAdapter
                    //
                    if (_agendaRdvProvider is RdvDataChannelProvider)
                    {
                        ((RdvDataChannelProvider)_agendaRdvProvider).DoctorId = nCyvelixDoctorCabId;
                        ((RdvDataChannelProvider)_agendaRdvProvider).DefaultDateTimeForAnchor = _sinceWhen;
                    }

                    // The shared web provider gets this cabinet's doctor id and start date before
                    // it is wrapped, so each loop pass talks about the right cabinet.
                    DataProviderServiceSyncProvider RDVlSyncProvider = new DataProviderServiceSyncProvider(_agendaRdvProvider);
                    RegisterCallbacks(RDVlSyncProvider);
                    orchestrator.LocalProvider = RDVlSyncProvider;

                    orchestrator.Direction = SyncDirectionOrder.Download;

                    // stats stays null if Synchronize throws, which keeps the statistics out of
                    // the report for this cabinet.
                    stats = orchestrator.Synchronize();

                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged with its stack trace and its message is added to the
                // report, then the method returns false below.
                OnlineLog.Error("SyncRDVService.Synchronize - Unable synchronize data.", ex);
                OnlineLog.Error(ex.StackTrace.ToString());
                _report += ex.Message;
            }
            finally
            {
                if (_btrAgendaProvider != null)
                {
                    _btrAgendaProvider.Close();
                }

                // Each cabinet adds a block headed by its id followed by the download and upload
                // counts; with three cabinets synced the report holds three such blocks.
                if (stats != null)
                {
                    _report += string.Format("\nDoctor :\t {0}\n", nCyvelixDoctorCabId);
                    _report += string.Format("Download Applied:\t {0}\n", stats.DownloadChangesApplied);
                    _report += string.Format("Download Failed:\t {0}\n", stats.DownloadChangesFailed);
                    _report += string.Format("Download Total:\t {0}\n", stats.DownloadChangesTotal);
                    _report += string.Format("Upload Applied:\t {0}\n", stats.UploadChangesApplied);
                    _report += string.Format("Upload Failed:\t {0}\n", stats.UploadChangesFailed);
                    _report += string.Format("Upload Total:\t {0}\n", stats.UploadChangesTotal);
                }

                Monitor.Exit(_syncInProgress);
            }

            return false;
        }
    }
}
