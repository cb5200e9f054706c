/*
 * Runs a single-instance WCF service that, for each praticien in the local data store,
 * synchronizes four kinds of cabinet configuration with remote data-provider services: praticien
 * info, opening hours, appointment types and extra working time. Open builds and authenticates one
 * channel provider per kind, counts clients and stores each caller's status callback; Close
 * reverses this and drops the providers once the last client has left. SynchronizeSync walks the
 * praticiens and, through SynchronizeOnlyForPrat, runs one Microsoft Sync Framework orchestration
 * per kind, collecting statistics in _report and sending start and end status through
 * ReportStatus. The inherited _mutex serializes Open and Close, while _syncInProgress is held
 * while providers are built or torn down and during every sync step. Monitor is re-entrant, so the
 * nested sync methods take that lock again on the same thread without blocking.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using Cyvelix.TaskService;
using Online.Framework;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CYVORIA.Contract;

namespace CYVORIA
{
	/// <summary>
	/// WCF service use to sync data.
	/// </summary>
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.Single,
        ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class SyncCabinetConfigService : CYVORIA.Model.SyncStatusBase, ICabConfigSync, ISyncDataServiceSpecificCabinet, IBaseSyncDataService
    {
        #region Properties and Members

        /// <summary>
        /// List of praticien for the cabinet. Should be reloaded each time to avoid having to restart the service.
        /// </summary>
        private List<Business.Data.Helpers.Praticien> _prats;

        /// <summary>
        /// Cyvelix data path
        /// </summary>
        private string _strDataPath;

        /// <summary>
        /// Sync provider to OpeningTimeProvider
        /// </summary>
        private JaSyncProviderServices.IOpeningTimeDataProvider _openingTimeProvider;

        /// <summary>
        /// Sync provider to RDVTypeProvider
        /// </summary>
        private JaSyncProviderServices.IRdvTypeDataProvider _rdvTypeProvider;

        /// <summary>
        /// Sync provider to ExtraWork
        /// </summary>
        private JaSyncProviderServices.IExtraWorkingTimeDataProvider _rdvExtraWorkTimeProvider;

        /// <summary>
        /// Sync provider to PraticienInfo
        /// </summary>
        private JaSyncProviderServices.IPraticienDataProvider _pratInfoProvider;

        /// <summary>
        /// Count of WCF client.
        /// </summary>
        private uint _nClients;

        /// <summary>
        /// simple sync report
        /// </summary>
        private string _report;

        /// <summary>
        /// Lock for the sync
        /// </summary>
        private object _syncInProgress = new object();

        #endregion Properties and Members

        #region Constructors

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public SyncCabinetConfigService()
        {
            // Construction only logs. The providers, data path and client count stay empty until
            // Open runs, and with InstanceContextMode.Single this one instance serves every
            // client.
            OnlineLog.Info("SyncCabinetConfigService Constructor");
        }
        #endregion Constructors

        #region ICabConfigSync Members

        /// <summary>
        /// Open the sync service.
        /// </summary>
        /// <param name="path">Cyvelix data directory.</param>
        ///<param name="login">User Login.</param>
        ///<param name="psw">User password.</param>
        /// <returns>True if open is successful.</returns>
        public CYVORIA.Contract.Data.OpenReturn Open(string path = null, string login = null, string psw = null)
        {
            // The lock is taken before the try, and the finally releases it only if this thread
            // holds it. It keeps concurrent Open and Close calls from interleaving their updates
            // to the client count, the callback list and the providers.
            Monitor.Enter(_mutex);
            try
            {
                OnlineLog.Info("Cabinet Config  synchro service Open");
                // An empty base address selects the fixed default endpoints. Otherwise each
                // service file name is appended directly, so the base must already end with a
                // separator: a base ending in "/" yields ".../OpeningTimeProvider.svc".
                string strBase = CYVORIA.Helpers.ProviderUriHelper.GetDataServiceProviderBaseAddress();

                string strTestOpenRDVHoraireDataProvider = strBase;
                string strTestRdvTypeDataProvider = strBase;
                string strTestRdvExtraWorkTime = strBase;
                string strTestPraticienData = strBase;

                if (string.IsNullOrEmpty(strBase))
                {
                    strTestOpenRDVHoraireDataProvider = "https://sync.provider.example:43310/OpeningTimeProvider.svc";
                    strTestRdvTypeDataProvider = "https://sync.provider.example:43310/RDVTypeProvider.svc";
                    strTestRdvExtraWorkTime = "https://sync.provider.example:43310/ExtraWorkProvider.svc";
                    strTestPraticienData = "https://sync.provider.example:43310/PraticienProvider.svc";
                }
                else
                {
                    strTestOpenRDVHoraireDataProvider += "OpeningTimeProvider.svc";
                    strTestRdvTypeDataProvider += "RDVTypeProvider.svc";
                    strTestRdvExtraWorkTime += "ExtraWorkProvider.svc";
                    strTestPraticienData += "PraticienProvider.svc";
                }

                OnlineLog.Info(string.Format("SyncCabinetConfigService.Open - {0}", strTestOpenRDVHoraireDataProvider));
                OnlineLog.Info(string.Format("SyncCabinetConfigService.Open - {0}", strTestRdvTypeDataProvider));

                CYVORIA.Contract.ITaskStatusCallback callback = null;
                // GetCallbackChannel throws when there is no current operation context or the
                // binding has no callback contract. That case is only logged, and Open goes on
                // without a status callback.
                try
                {
                    callback = System.ServiceModel.OperationContext.Current.GetCallbackChannel<CYVORIA.Contract.ITaskStatusCallback>();
                }
                catch
                {
                    OnlineLog.Warning("SyncCabinetConfigService.Open - No status callback.");
                }

                // Each distinct callback channel is stored once, so a client that opens twice
                // still gets a single copy of each status report. Close removes it again.
                if (callback != null)
                {
                    if (_callBackStatus == null)
                    {
                        _callBackStatus = new List<CYVORIA.Contract.ITaskStatusCallback>();
                    }

                    if (!_callBackStatus.Contains(callback))
                    {
                        _callBackStatus.Add(callback);
                    }
                }

                // Later clients reuse the providers built by an earlier successful Open, and the
                // count just goes up. Only the opening-time and appointment-type providers are
                // checked here. The first client, with the count at 0, always falls through and
                // rebuilds all four providers.
                if (_openingTimeProvider != null && _rdvTypeProvider != null && 0 < _nClients)
                {
                    _nClients++;
                    return CYVORIA.Contract.Data.OpenReturn.Yes;
                }

                // Holding this lock while the providers are replaced means a sync running on
                // another thread never sees them swapped mid-run. If a sync is running, this call
                // waits for it to end.
                Monitor.Enter(_syncInProgress);
                try
                {
                    // The data path is looked up once and cached for later opens and syncs. If the
                    // lookup returns nothing, an error is logged and a fixed default directory is
                    // used.
                    if (string.IsNullOrEmpty(_strDataPath))
                    {
                        _strDataPath = ApplicationHelper.CyvelixDataPath();
                        if (string.IsNullOrEmpty(_strDataPath))
                        {
                            OnlineLog.Error("AG_SYNC", "SyncCabinetConfigService.Open - Get registry for Data path failed.");
                            _strDataPath = "C:\\juliew\\datas\\";
                        }
                    }

                    // Only the opening-time provider gets the credentials, and only when both
                    // login and psw are non-empty. The other three providers are built from their
                    // address alone.
                    if (!string.IsNullOrEmpty(login) && !string.IsNullOrEmpty(psw))
                    {
                        _openingTimeProvider = new Business.Data.Sync.Helpers.RdvHoraireDataChannelProvider(login, psw, strTestOpenRDVHoraireDataProvider);
                    }
                    else
                    {
                        _openingTimeProvider = new Business.Data.Sync.Helpers.RdvHoraireDataChannelProvider(strTestOpenRDVHoraireDataProvider);
                    }
                    // Providers are created and authenticated one after another, and the first one
                    // that fails ends Open with No. On that path the client count is not
                    // incremented.
                    if (_openingTimeProvider == null || !_openingTimeProvider.IsAuthentified())
                    {
                        OnlineLog.Warning(string.Format("SyncCabinetConfigService.Open - Unable to Authentify Data Provider Service. type {0}", typeof(Business.Data.Sync.Helpers.RdvHoraireDataChannelProvider)));
                        return CYVORIA.Contract.Data.OpenReturn.No;
                    }

                    _rdvTypeProvider = new Business.Data.Sync.Helpers.RdvTypeDataChannelProvider(strTestRdvTypeDataProvider);
                    if (_rdvTypeProvider == null || !_rdvTypeProvider.IsAuthentified())
                    {
                        OnlineLog.Warning(string.Format("SyncCabinetConfigService.Open - Unable to Authentify Data Provider Service. type {0}", typeof(Business.Data.Sync.Helpers.RdvTypeDataChannelProvider)));
                        return CYVORIA.Contract.Data.OpenReturn.No;
                    }

                    _rdvExtraWorkTimeProvider = new Business.Data.Sync.Helpers.RdvExtraWorkTimeChannelProvider(strTestRdvExtraWorkTime);
                    if (_rdvExtraWorkTimeProvider == null || !_rdvExtraWorkTimeProvider.IsAuthentified())
                    {
                        OnlineLog.Warning(string.Format("SyncCabinetConfigService.Open - Unable to Authentify Data Provider Service. type {0}", typeof(Business.Data.Sync.Helpers.RdvExtraWorkTimeChannelProvider)));
                        return CYVORIA.Contract.Data.OpenReturn.No;
                    }

                    _pratInfoProvider = new Business.Data.Sync.Helpers.PraticienDataChannelProvider(strTestPraticienData);
                    if (_pratInfoProvider == null || !_pratInfoProvider.IsAuthentified())
                    {
                        OnlineLog.Warning(string.Format("SyncCabinetConfigService.Open - Unable to Authentify Data Provider Service. type {0}", typeof(Business.Data.Sync.Helpers.PraticienDataChannelProvider)));
                        return CYVORIA.Contract.Data.OpenReturn.No;
                    }

                    // The count rises only after all four providers have authenticated. Close
                    // decrements it and releases the providers when it reaches zero.
                    _nClients++;
                    return CYVORIA.Contract.Data.OpenReturn.Yes;
                }
                finally
                {
                    // The Exit is guarded, so the release happens only when this thread still
                    // holds the lock. The same holds on every return path inside the try.
                    if (Monitor.IsEntered(_syncInProgress))
                    {
                        Monitor.Exit(_syncInProgress);
                    }
                }
            }
            catch (Business.Data.Sync.Helpers.BtrException btrEx)
            {
                // Every failure path clears all four providers. IsAlive then reports false, and
                // the next Open skips the reuse shortcut and rebuilds them.
                _openingTimeProvider = null;
                _rdvTypeProvider = null;
                _rdvExtraWorkTimeProvider = null;
                _pratInfoProvider = null;
                OnlineLog.Warning(string.Format("SyncCabinetConfigService.Open - Btrv error : {0}", btrEx.Message));
                // Only a bad path name or a missing file status maps to NeedRestart. Any other
                // status code leaves the catch and ends at the final No.
                if (btrEx.Code == InteropOW_C.StatusBtr.BTR_BAD_PATH_NAME || btrEx.Code == InteropOW_C.StatusBtr.BTR_FILE_NOT_EXISTS)
                {
                    return CYVORIA.Contract.Data.OpenReturn.NeedRestart;
                }
            }
            catch (ArgumentException)
            {
                // Each exception type maps to its own OpenReturn value: ArgumentException to
                // BadIdentity, PlatformNotSupportedException to NeedClose, and
                // MessageSecurityException to NeedCredit.
                _openingTimeProvider = null;
                _rdvTypeProvider = null;
                _rdvExtraWorkTimeProvider = null;
                _pratInfoProvider = null;
                return CYVORIA.Contract.Data.OpenReturn.BadIdentity;
            }
            catch (PlatformNotSupportedException)
            {
                _openingTimeProvider = null;
                _rdvTypeProvider = null;
                _rdvExtraWorkTimeProvider = null;
                _pratInfoProvider = null;
                return CYVORIA.Contract.Data.OpenReturn.NeedClose;
            }
            catch (System.ServiceModel.Security.MessageSecurityException)
            {
                _openingTimeProvider = null;
                _rdvTypeProvider = null;
                _rdvExtraWorkTimeProvider = null;
                _pratInfoProvider = null;
                return CYVORIA.Contract.Data.OpenReturn.NeedCredit;
            }
            catch (Exception ex)
            {
                // Any other exception is logged with its details, and Open ends with the No
                // returned after the finally.
                OnlineLog.Error("SyncCabinetConfigService.Open - Unable to open sync service.", ex);
                _openingTimeProvider = null;
                _rdvTypeProvider = null;
                _rdvExtraWorkTimeProvider = null;
                _pratInfoProvider = null;
            }
            finally
            {
                // The finally runs on every exit, including the early Yes and No returns inside
                // the try. That guarantees _mutex is released before the result reaches the
                // caller.
                if (Monitor.IsEntered(_mutex))
                {
                    Monitor.Exit(_mutex);
                }
            }
            // This line is reached only after a catch that did not return: an unlisted status code
            // or a general exception.
            return CYVORIA.Contract.Data.OpenReturn.No;
        }

        /// <summary>
        /// Close the sync service.
        /// </summary>
        public void Close()
        {
            // Close uses the same _mutex as Open, so the open and close bookkeeping of different
            // clients never interleaves.
            Monitor.Enter(_mutex);
            try
            {
                CYVORIA.Contract.ITaskStatusCallback callback = null;
                // As in Open, a missing callback channel is tolerated, and the client count is
                // still decremented.
                try
                {
                    callback = System.ServiceModel.OperationContext.Current.GetCallbackChannel<CYVORIA.Contract.ITaskStatusCallback>();
                }
                catch
                {
                    OnlineLog.Warning("SyncCabinetConfigService.Close - No status callback.");
                }

                if (callback != null && _callBackStatus != null)
                {
                    _callBackStatus.Remove(callback);
                }

                // The decrement is clamped at zero. An extra Close without a matching Open
                // therefore cannot wrap the unsigned counter round to its maximum value.
                if (0 < _nClients)
                {
                    _nClients--;
                }

                // When the last client leaves, all stored callbacks are dropped and the providers
                // are released. The next Open then rebuilds and re-authenticates them.
                if (_nClients < 1)
                {
                    if (_callBackStatus != null) _callBackStatus.Clear();

                    // Taking this lock ensures the providers are not cleared under a running sync.
                    // Close blocks until that sync has finished.
                    Monitor.Enter(_syncInProgress);
                    _openingTimeProvider = null;
                    _rdvTypeProvider = null;
                    _rdvExtraWorkTimeProvider = null;
                    _pratInfoProvider = null;
                    if (Monitor.IsEntered(_syncInProgress))
                    {
                        Monitor.Exit(_syncInProgress);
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
        /// Query the servie to know if is alive.
        /// </summary>
        /// <returns>True if is alive.</returns>
        public bool IsAlive()
        {
            try
            {
                // The fields are read without any lock. The && chain is evaluated left to right,
                // so a null provider stops it before its IsAuthentified call.
                return _openingTimeProvider != null && _rdvTypeProvider != null && _rdvExtraWorkTimeProvider != null && _pratInfoProvider != null
                    && _rdvTypeProvider.IsAuthentified() && _openingTimeProvider.IsAuthentified() && _rdvExtraWorkTimeProvider.IsAuthentified() && _pratInfoProvider.IsAuthentified();
            }
            catch (Exception ex)
            {
                // An exception from any IsAuthentified call is logged and treated as not alive.
                OnlineLog.Error("SyncCabinetConfigService.IsAlive - Service is dead!", ex);
                return false;
            }
        }

        /// <summary>
        /// synchronize open hours, acte and extra work times.
        /// </summary>
        /// <returns>True if successful.</returns>
        public async Task Synchronize()
        {
            // SynchronizeSync runs on a task-pool thread. Its boolean result is not passed back
            // through this Task, so callers learn the outcome from the status reports that
            // SynchronizeSync sends.
            await System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                return SynchronizeSync();
            });
        }
        /// <summary>
        /// This is the blocking form of Synchronize. It sends a start status, holds _syncInProgress
        /// for the whole run and syncs each praticien, then sends a Finished status whose text
        /// depends on the result, with _report attached.
        /// </summary>
        public bool SynchronizeSync()
        {
            ReportStatus(new Contract.Data.StatusArg { Finished = false, WorkName = "Synchronize Cabinet config..." });

            // The lock is held for the whole run, so Open's rebuild, Close's teardown and a second
            // concurrent run all wait behind it. The nested per-praticien methods re-enter it on
            // the same thread.
            Monitor.Enter(_syncInProgress);
            // The report is reset for each run. Each per-kind step appends its statistics block,
            // and an exception in a step replaces the whole text with its message.
            _report = "";
            bool rtrn = false;
            try
            {
                int numberOfPrat = 0;
                // The list is reloaded on every run, so a praticien added since is synced too.
                _prats = Business.Data.Helpers.ConstHelper.AllPraticien(_strDataPath);

                // A null list is treated like an empty one: no sync runs, rtrn stays false, and
                // the Failed status is sent.
                if (_prats != null)
                {
                    numberOfPrat = _prats.Count;
                }

                if (0 < numberOfPrat)
                {
                    rtrn = true;
                    // Praticiens are addressed by their 1-based position, not by any field of the
                    // loaded objects; with three entries the ids passed are 1, 2 and 3. The
                    // non-short-circuit &= keeps syncing the others after a failure, so results
                    // true, false, true give false.
                    for (int i = 1; i <= numberOfPrat; i++)
                    {
                        rtrn &= SynchronizeOnlyForPrat(i);
                    }
                }

                return rtrn;
            }
            finally
            {
                // Enter happened before the try, so the lock is held here. It is released before
                // the final status is sent, which lets a waiting Open or Close go ahead.
                Monitor.Exit(_syncInProgress);

                if (!rtrn)
                {
                    ReportStatus(new Contract.Data.StatusArg { Finished = true, WorkName = "Synchronize Cabinet config Failed.", Report = _report });
                }
                else
                {
                    ReportStatus(new Contract.Data.StatusArg { Finished = true, WorkName = "Synchronize Cabinet config Ended.", Report = _report });
                }
            }
        }

        /// <summary>
        /// Synchronize praticien1 info
        /// </summary>
        /// <param name="nCyvelixDoctorId"></param>
        public bool SynchronizePratInfoForPrat(int nCyvelixDoctorCabId)
        {
            // This lock is re-entered when the call comes from SynchronizeOnlyForPrat on the same
            // thread. A direct client call instead waits for any full run to finish.
            Monitor.Enter(_syncInProgress);

            Microsoft.Synchronization.SyncOperationStatistics stat = null;

            try
            {
                // The provider is null when Open has not succeeded or Close has released it. The
                // method then returns false, and the finally still releases the lock.
                if (_pratInfoProvider == null)
                {
                    OnlineLog.Error("SyncCabinetConfigService.SynchronizePratInfoForPrat - No provider for synchronisation.");
                    return false;
                }

                // The local store side is opened on the data path for this cabinet id. The
                // data-contract type chooses which kind of record it exposes.
                var cabinetInfoBasicSyncProvider = new Business.Data.Sync.CabinetInfoBasicSyncProvider(_strDataPath, nCyvelixDoctorCabId, typeof(JaSyncProviderServices.Contract.Data.PraticienDataContract));

                // The orchestrator pairs that store, as RemoteProvider, with a wrapper around the
                // service channel, as LocalProvider. RegisterCallbacks hooks each provider before
                // the run.
                var syncOrchestrator = new Microsoft.Synchronization.SyncOrchestrator();
                RegisterCallbacks(cabinetInfoBasicSyncProvider);
                syncOrchestrator.RemoteProvider = cabinetInfoBasicSyncProvider;

                var dataProviderServiceSyncProvider = new Business.Data.Sync.DataProviderServiceSyncProvider(_pratInfoProvider);
                RegisterCallbacks(dataProviderServiceSyncProvider);
                syncOrchestrator.LocalProvider = dataProviderServiceSyncProvider;

                // With UploadAndDownload, changes flow first from LocalProvider (the service
                // wrapper) to RemoteProvider (the store), then back the other way.
                syncOrchestrator.Direction = Microsoft.Synchronization.SyncDirectionOrder.UploadAndDownload;

                // Synchronize returns the statistics used for the report. If it throws, stat stays
                // null and no block is appended.
                stat = syncOrchestrator.Synchronize();

                return true;
            }
            catch (Exception syncEx)
            {
                OnlineLog.Error("SyncCabinetConfigService.SynchronizeExtraWorkTimeForPrat - Unable synchronize data.", syncEx);
                OnlineLog.Error(syncEx.StackTrace.ToString());
                // A failure replaces the report with the exception message, dropping blocks
                // appended earlier in the run. The step returns false instead of rethrowing, so
                // the loops carry on.
                _report = syncEx.Message;
                return false;
            }
            finally
            {
                // This appends one seven-line block: a heading with the cabinet id, then the
                // applied, failed and total counts for download and for upload. For example, 5
                // applied downloads give the line "Download Applied:\t 5".
                if (stat != null)
                {
                    _report += string.Format("\n Special Day for Doctor :\t {0}\n", nCyvelixDoctorCabId);
                    _report += string.Format("Download Applied:\t {0}\n", stat.DownloadChangesApplied);
                    _report += string.Format("Download Failed:\t {0}\n", stat.DownloadChangesFailed);
                    _report += string.Format("Download Total:\t {0}\n", stat.DownloadChangesTotal);
                    _report += string.Format("Upload Applied:\t {0}\n", stat.UploadChangesApplied);
                    _report += string.Format("Upload Failed:\t {0}\n", stat.UploadChangesFailed);
                    _report += string.Format("Upload Total:\t {0}\n", stat.UploadChangesTotal);
                }

                if (Monitor.IsEntered(_syncInProgress))
                {
                    Monitor.Exit(_syncInProgress);
                }
            }
        }

        /// <summary>
        /// Synchronize extra work time (called special days in service).
        /// </summary>
        /// <param name="nCyvelixDoctorId"></param>
        public bool SynchronizeExtraWorkTimeForPrat(int nCyvelixDoctorCabId)
        {
            // The same locking rules apply as in SynchronizePratInfoForPrat: the lock is
            // re-entrant inside a full run and waits for that run when called directly.
            Monitor.Enter(_syncInProgress);

            Microsoft.Synchronization.SyncOperationStatistics stat = null;

            try
            {
                if (_rdvExtraWorkTimeProvider == null)
                {
                    OnlineLog.Error("SyncCabinetConfigService.SynchronizeExtraWorkTimeForPrat - No provider for synchronisation.");
                    return false;
                }

                // The extra-working-time contract type makes the store expose that kind of record
                // for this cabinet id.
                var cabinetInfoBasicSyncProvider = new Business.Data.Sync.CabinetInfoBasicSyncProvider(_strDataPath, nCyvelixDoctorCabId, typeof(JaSyncProviderServices.Contract.Data.ExtraWorkTimeDataContract));

                var syncOrchestrator = new Microsoft.Synchronization.SyncOrchestrator();
                RegisterCallbacks(cabinetInfoBasicSyncProvider);
                syncOrchestrator.RemoteProvider = cabinetInfoBasicSyncProvider;

                // One shared provider instance serves every praticien, so its DoctorId is set to
                // this cabinet id before each run. Doing this under _syncInProgress stops another
                // thread from retargeting it mid-sync. A provider of any other type is used
                // unchanged.
                if (_rdvExtraWorkTimeProvider is Business.Data.Sync.Helpers.RdvExtraWorkTimeChannelProvider)
                {
                    (_rdvExtraWorkTimeProvider as Business.Data.Sync.Helpers.RdvExtraWorkTimeChannelProvider).DoctorId = nCyvelixDoctorCabId;
                }

                var dataProviderServiceSyncProvider = new Business.Data.Sync.DataProviderServiceSyncProvider(_rdvExtraWorkTimeProvider);
                RegisterCallbacks(dataProviderServiceSyncProvider);
                syncOrchestrator.LocalProvider = dataProviderServiceSyncProvider;

                syncOrchestrator.Direction = Microsoft.Synchronization.SyncDirectionOrder.UploadAndDownload;

                // Only a completed run sets stat, so a throw here leaves no statistics block and
                // goes to the catch below.
                stat = syncOrchestrator.Synchronize();

                return true;
            }
            catch (Exception syncEx)
            {
                OnlineLog.Error("SyncCabinetConfigService.SynchronizeExtraWorkTimeForPrat - Unable synchronize data.", syncEx);
                OnlineLog.Error(syncEx.StackTrace.ToString());
                // As in the other steps, the message overwrites the accumulated report rather than
                // being appended to it.
                _report = syncEx.Message;
                return false;
            }
            finally
            {
                if (stat != null)
                {
                    _report += string.Format("\n Special Day for Doctor :\t {0}\n", nCyvelixDoctorCabId);
                    _report += string.Format("Download Applied:\t {0}\n", stat.DownloadChangesApplied);
                    _report += string.Format("Download Failed:\t {0}\n", stat.DownloadChangesFailed);
                    _report += string.Format("Download Total:\t {0}\n", stat.DownloadChangesTotal);
                    _report += string.Format("Upload Applied:\t {0}\n", stat.UploadChangesApplied);
                    _report += string.Format("Upload Failed:\t {0}\n", stat.UploadChangesFailed);
                    _report += string.Format("Upload Total:\t {0}\n", stat.UploadChangesTotal);
                }

                if (Monitor.IsEntered(_syncInProgress))
                {
                    Monitor.Exit(_syncInProgress);
                }
            }
        }

        /// <summary>
        /// Synchronize Open Hours.
        /// </summary>
        /// <param name="nCyvelixDoctorId"></param>
        public bool SynchronizeOpeningHoursForPrat(int nCyvelixDoctorCabId)
        {
            // The lock is re-entered inside a full run and waited on when this method is called on
            // its own.
            Monitor.Enter(_syncInProgress);

            Microsoft.Synchronization.SyncOperationStatistics stat = null;

            try
            {
                if (_openingTimeProvider == null)
                {
                    OnlineLog.Error("SyncCabinetConfigService.SynchronizeOpeningHoursForPrat - No provider for synchronisation.");
                    return false;
                }

                // The opening-time contract type makes the store expose opening hours for this
                // cabinet id.
                var cabinetInfoBasicSyncProvider = new Business.Data.Sync.CabinetInfoBasicSyncProvider(_strDataPath, nCyvelixDoctorCabId, typeof(JaSyncProviderServices.Contract.Data.OpeningTimeDataContract));

                var syncOrchestrator = new Microsoft.Synchronization.SyncOrchestrator();
                RegisterCallbacks(cabinetInfoBasicSyncProvider);
                syncOrchestrator.RemoteProvider = cabinetInfoBasicSyncProvider;

                // The shared opening-time provider is pointed at this cabinet id before the run.
                // It was built in Open, possibly with credentials, and is reused for every
                // praticien.
                if (_openingTimeProvider is Business.Data.Sync.Helpers.RdvHoraireDataChannelProvider)
                {
                    (_openingTimeProvider as Business.Data.Sync.Helpers.RdvHoraireDataChannelProvider).DoctorId = nCyvelixDoctorCabId;
                }

                var dataProviderServiceSyncProvider = new Business.Data.Sync.DataProviderServiceSyncProvider(_openingTimeProvider);
                RegisterCallbacks(dataProviderServiceSyncProvider);
                syncOrchestrator.LocalProvider = dataProviderServiceSyncProvider;

                syncOrchestrator.Direction = Microsoft.Synchronization.SyncDirectionOrder.UploadAndDownload;

                stat = syncOrchestrator.Synchronize();

                return true;
            }
            catch (Exception syncEx)
            {
                OnlineLog.Error("SyncRDVService.SynchronizeOpeningHoursForPrat - Unable synchronize data.", syncEx);
                OnlineLog.Error(syncEx.StackTrace.ToString());
                _report = syncEx.Message;
                return false;
            }
            finally
            {
                if (stat != null)
                {
                    // The heading reads "Open hours for Doctor" followed by the id; the six
                    // counter lines follow the same layout as in the other steps.
                    _report += string.Format("\nOpen hours for Doctor :\t {0}\n", nCyvelixDoctorCabId);
                    _report += string.Format("Download Applied:\t {0}\n", stat.DownloadChangesApplied);
                    _report += string.Format("Download Failed:\t {0}\n", stat.DownloadChangesFailed);
                    _report += string.Format("Download Total:\t {0}\n", stat.DownloadChangesTotal);
                    _report += string.Format("Upload Applied:\t {0}\n", stat.UploadChangesApplied);
                    _report += string.Format("Upload Failed:\t {0}\n", stat.UploadChangesFailed);
                    _report += string.Format("Upload Total:\t {0}\n", stat.UploadChangesTotal);
                }

                if (Monitor.IsEntered(_syncInProgress))
                {
                    Monitor.Exit(_syncInProgress);
                }
            }
        }

        /// <summary>
        /// Synchronize type de rdv.
        /// </summary>
        /// <param name="nCyvelixDoctorId"></param>
        public bool SynchronizeRdvTypeForPrat(int nCyvelixDoctorCabId)
        {
            // The lock is re-entered inside a full run and waited on when this method is called on
            // its own.
            Monitor.Enter(_syncInProgress);

            Microsoft.Synchronization.SyncOperationStatistics stat = null;

            try
            {
                if (_rdvTypeProvider == null)
                {
                    OnlineLog.Error("SyncCabinetConfigService.SynchronizeRdvTypeForPrat - No provider for synchronisation.");
                    return false;
                }

                // The acte contract type makes the store expose appointment types for this cabinet
                // id.
                var cabinetInfoBasicSyncProvider = new Business.Data.Sync.CabinetInfoBasicSyncProvider(_strDataPath, nCyvelixDoctorCabId, typeof(JaSyncProviderServices.Contract.Data.ActeDataContract));

                var syncOrchestrator = new Microsoft.Synchronization.SyncOrchestrator();
                RegisterCallbacks(cabinetInfoBasicSyncProvider);
                syncOrchestrator.RemoteProvider = cabinetInfoBasicSyncProvider;

                // The appointment-type provider is retargeted to this cabinet id under the lock,
                // as in the other steps that set DoctorId.
                if (_rdvTypeProvider is Business.Data.Sync.Helpers.RdvTypeDataChannelProvider)
                {
                    (_rdvTypeProvider as Business.Data.Sync.Helpers.RdvTypeDataChannelProvider).DoctorId = nCyvelixDoctorCabId;
                }

                var dataProviderServiceSyncProvider = new Business.Data.Sync.DataProviderServiceSyncProvider(_rdvTypeProvider);
                RegisterCallbacks(dataProviderServiceSyncProvider);
                syncOrchestrator.LocalProvider = dataProviderServiceSyncProvider;

                syncOrchestrator.Direction = Microsoft.Synchronization.SyncDirectionOrder.UploadAndDownload;

                // The statistics returned here feed the "Type Acte Doctor" block appended in the
                // finally.
                stat = syncOrchestrator.Synchronize();

                return true;
            }
            catch (Exception syncEx)
            {
                OnlineLog.Error("SyncRDVService.SynchronizeRdvTypeForPrat - Unable synchronize data.", syncEx);
                OnlineLog.Error(syncEx.StackTrace.ToString());
                _report = syncEx.Message;
                return false;
            }
            finally
            {
                if (stat != null)
                {
                    _report += string.Format("\nType Acte Doctor :\t {0}\n", nCyvelixDoctorCabId);
                    _report += string.Format("Download Applied:\t {0}\n", stat.DownloadChangesApplied);
                    _report += string.Format("Download Failed:\t {0}\n", stat.DownloadChangesFailed);
                    _report += string.Format("Download Total:\t {0}\n", stat.DownloadChangesTotal);
                    _report += string.Format("Upload Applied:\t {0}\n", stat.UploadChangesApplied);
                    _report += string.Format("Upload Failed:\t {0}\n", stat.UploadChangesFailed);
                    _report += string.Format("Upload Total:\t {0}\n", stat.UploadChangesTotal);
                }

                if (Monitor.IsEntered(_syncInProgress))
                {
                    Monitor.Exit(_syncInProgress);
                }
            }
        }

        /// <summary>
        /// Runs the four per-kind syncs for one cabinet id in a fixed order: praticien info,
        /// opening hours, appointment types, then extra working time. The &amp;= runs all four even
        /// after a failure and returns true only if every one succeeded.
        /// </summary>
        public bool SynchronizeOnlyForPrat(int nCyvelixDoctorCabId)
        {
            // Re-entering here holds the lock across all four steps, so no Open or Close can
            // change the providers between them.
            Monitor.Enter(_syncInProgress);

            bool rtrn = true;
            try
            {
                rtrn &= SynchronizePratInfoForPrat(nCyvelixDoctorCabId);
                rtrn &= SynchronizeOpeningHoursForPrat(nCyvelixDoctorCabId);
                rtrn &= SynchronizeRdvTypeForPrat(nCyvelixDoctorCabId);
                rtrn &= SynchronizeExtraWorkTimeForPrat(nCyvelixDoctorCabId);

                return rtrn;
            }
            catch (Exception syncEx)
            {
                // Each per-kind method catches its own exceptions, so this catch only sees
                // failures outside them. Like them, it replaces the report with the message and
                // returns false.
                OnlineLog.Error("SyncCabinetConfigService.SynchronizeOnlyForPrat - Unable synchronize data.", syncEx);
                OnlineLog.Error(syncEx.StackTrace.ToString());
                _report = syncEx.Message;
                return false;
            }
            finally
            {
                // The lock is released once per Enter, so the outer hold from SynchronizeSync
                // stays in place after this method returns.
                if (Monitor.IsEntered(_syncInProgress))
                {
                    Monitor.Exit(_syncInProgress);
                }
            }
        }
        #endregion ICabConfigSync Membres
    }
}
