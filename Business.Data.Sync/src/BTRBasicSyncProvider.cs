/*
 * Connects a Btrieve-style data store (BTRBaseModel) to the Microsoft Sync Framework
 * simple-provider model, using full enumeration. Sync metadata and the replica id live in a "Sync"
 * folder next to the data file. The replica id is created once, saved with BinaryFormatter and
 * read back through a binder that restricts which types can load. Every item is found through the
 * first field of the first identity rule in the metadata schema, and that value is the key for
 * each get, update and delete. LoadChangeData wraps a source row in an ItemTransfer, which the
 * destination's InsertItem, UpdateItem and conflict methods unwrap. Conflicts go to the source,
 * except the local-update/remote-delete case.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Linq;

using Microsoft.Synchronization;
using Microsoft.Synchronization.MetadataStorage;
using Microsoft.Synchronization.SimpleProviders;
using Online.Framework;
using Business.Data.BTR;

namespace Business.Data.Sync {
    /// <summary>
    /// Acts as the full-enumeration provider, the concurrency and constraint conflict resolver, and
    /// the item id generator for the framework.
    /// </summary>
    public class BTRBasicSyncProvider : FullEnumerationSimpleSyncProvider, ISimpleSyncProviderConcurrencyConflictResolver, ISimpleSyncProviderConstraintConflictResolver, ISimpleSyncProviderIdGenerator
    {
        #region Fields (9) 

        /// <summary>
        /// Reported through ProviderVersion and also passed to SimpleSyncServices in
        /// CleanupDeletedItems, so both see the same version.
        /// </summary>
        private const short PROVIDER_VERSION = 1;
        /// <summary>
        /// The row store that all item reads and writes go through. It also builds the
        /// ItemFieldDictionary versions returned to the framework.
        /// </summary>
        private BTRBaseModel _dataStore;
        /// <summary>
        /// Opened by GetMetadataStore or CleanupDeletedItems and disposed by CloseMetadataStore.
        /// Null between sessions.
        /// </summary>
        private SqlMetadataStore _metadataStore;
        private string _replicaMetadataFile;
        private string _replicaIdFile;
        private SyncId _replicaId;
        private SyncIdFormatGroup _idFormats;
        /// <summary>
        /// Row type passed to every store lookup; MetadataSchema is also derived from it.
        /// </summary>
        private Type _outputDataModel;
        private ItemMetadataSchema _schema;

        #endregion Fields 

        #region Constructors (1) 

        /// <summary>
        /// The files are named after the data file. For a ConnectionPath of X\a.dat they are
        /// X\Sync\a.dat.Metadata and X\Sync\a.dat.Replicaid.
        /// </summary>
        public BTRBasicSyncProvider(BTRBaseModel model, Type dataModel)
        {
            _outputDataModel = dataModel;
            _dataStore = model;

            string datastoreDir = model.ConnectionPath;
            string datastoreFileName = Path.GetFileName(datastoreDir);
            string syncDir = Path.GetDirectoryName(datastoreDir) + "\\Sync\\";
            if (!Directory.Exists(syncDir))
                Directory.CreateDirectory(syncDir);


            _replicaMetadataFile = syncDir + datastoreFileName + ".Metadata";
            _replicaIdFile = syncDir + datastoreFileName + ".Replicaid";

            // Both id formats are fixed length. Item ids must be exactly 24 bytes and replica ids
            // 16 bytes, which is the size of the Guid that GetReplicaIdFromFile creates.
            _idFormats = new SyncIdFormatGroup();
            _idFormats.ItemIdFormat.IsVariableLength = false;
            _idFormats.ItemIdFormat.Length = 24;

            _idFormats.ReplicaIdFormat.IsVariableLength = false;
            _idFormats.ReplicaIdFormat.Length = 16;

            // Both handlers are attached once per instance and always choose SourceWins, so the
            // incoming change is kept over the local one.
            ItemConstraint += new EventHandler<SimpleSyncItemConstraintEventArgs>(BTRVBasicSyncProvider_ItemConstraint);
            ItemConflicting += new EventHandler<SimpleSyncItemConflictingEventArgs>(BTRVBasicSyncProvider_ItemConflicting);
        }
        #endregion Constructors 

        #region ISimpleSyncProviderIdGenerator Members

        /// <summary>
        /// The keyAndVersion argument is not read. Every call returns a fresh random id whatever
        /// the item holds.
        /// </summary>
        public SyncId GenerateNewItemId(ItemFieldDictionary keyAndVersion)
        {
            // Item ids produced here are GUIDs of 16 bytes, zero-padded to the 24-byte item id
            // format declared in the constructor.
            byte[] id = new byte[24];
            Guid.NewGuid().ToByteArray().CopyTo(id, 0);
            return new SyncId(id, false);
        }

        private void BTRVBasicSyncProvider_ItemConflicting(object sender, SimpleSyncItemConflictingEventArgs e)
        {
            e.SetResolutionAction(ConflictResolutionAction.SourceWins);
        }

        private void BTRVBasicSyncProvider_ItemConstraint(object sender, SimpleSyncItemConstraintEventArgs e)
        {
            e.SetResolutionAction(ConstraintConflictResolutionAction.SourceWins);
        }

        #endregion

        #region Properties (4) 

        /// <summary>
        /// Loaded lazily. The first read either loads the id from _replicaIdFile or creates and
        /// saves a new one, and later reads reuse the cached SyncId.
        /// </summary>
        public SyncId ReplicaId
        {
            get
            {
                if (_replicaId == null)
                    _replicaId = GetReplicaIdFromFile(_replicaIdFile);
                return _replicaId;
            }
        }

        public override SyncIdFormatGroup IdFormats { get { return _idFormats; } }

        public override short ProviderVersion { get { return PROVIDER_VERSION; } }

        /// <summary>
        /// Computed once from the output data model type and then cached. Every method that reads
        /// IdentityRules depends on this schema.
        /// </summary>
        public override ItemMetadataSchema MetadataSchema
        {
            get
            {
                if (_schema == null)
                {
                    _schema = _outputDataModel.GetMetadataSchema();
                }
                return _schema;
            }
        }

        #endregion Properties 

        #region Methods (16) 

        // Public Methods (16)

        public override void BeginSession()
        {
        }

        /// <summary>
        /// Removes tombstones older than the given timespan. It opens and disposes the same
        /// _metadataStore field used by GetMetadataStore and EndSession, so it should run only
        /// between sync sessions.
        /// </summary>
        public void CleanupDeletedItems(TimeSpan timespan)
        {
            InitializeMetadataStore();

            SimpleSyncServices simpleSyncServiceObj = new SimpleSyncServices(_idFormats, _metadataStore, ReplicaId, CultureInfo.CurrentCulture, PROVIDER_VERSION);
            simpleSyncServiceObj.CleanupDeletedItems(timespan);

            CloseMetadataStore();
        }

        public override void DeleteItem(ItemFieldDictionary keyAndExpectedVersion, RecoverableErrorReportingContext recoverableErrorReportingContext, out bool commitKnowledgeAfterThisItem)
        {
            OnlineLog.Info("AG_SYNC", "BTRBasicSyncProvider.DeleteItem - Begin.");
            // ItemFieldDictionary is read as a dictionary keyed by field id, so the identity value
            // can be looked up directly.
            IDictionary<uint, ItemField> itemFieldsDictionary = (IDictionary<uint, ItemField>)keyAndExpectedVersion;
            // The identity value is the first field of the first identity rule. If the schema has
            // no rule or no field ids, nothing is deleted and the method still ends normally.
            IdentityRule[] rules = MetadataSchema.IdentityRules.ToArray();
            if (rules.Count() > 0)
            {
                var firstRule = rules.First();
                if ((firstRule.IdentityFieldIds != null) && (firstRule.IdentityFieldIds.Count() > 0))
                {
                    // Despite its name, this holds the identity field id, not an error code.
                    uint error = firstRule.IdentityFieldIds.First();
                    object syncId = itemFieldsDictionary[error].Value;
                    // A failed delete is only logged as a warning. No recoverable error is
                    // recorded, so the framework treats the item as deleted.
                    if (!_dataStore.DeleteBTRVRowWithSyncId(syncId))
                        OnlineLog.Warning("AG_SYNC", "BTRBasicSyncProvider.DeleteItem - Unable to delete item.");
                }
            }
            OnlineLog.Info("AG_SYNC", "BTRBasicSyncProvider.DeleteItem - End.");
            // Knowledge is not committed per item here. It is left to the framework's batch
            // handling.
            commitKnowledgeAfterThisItem = false;
        }

        public override void UpdateItem(object itemData, IEnumerable<SyncId> changeUnitsToUpdate,
            ItemFieldDictionary keyAndExpectedVersion, RecoverableErrorReportingContext recoverableErrorReportingContext,
            out ItemFieldDictionary keyAndUpdatedVersion, out bool commitKnowledgeAfterThisItem)
        {
            OnlineLog.Info("AG_SYNC", "BTRBasicSyncProvider.UpdateItem - Begin.");
            // itemData is always the ItemTransfer built by the source's LoadChangeData, and
            // ItemData holds the full source row.
            ItemTransfer itemTransfered = (ItemTransfer)itemData;
            object newItemInfos = itemTransfered.ItemData;
            IDictionary<uint, ItemField> itemFieldsDictionary = (IDictionary<uint, ItemField>)keyAndExpectedVersion;
            Exception recoverableException = null;

            // a principal sync key should always be unique to identify sync entities 
            IdentityRule[] rules = MetadataSchema.IdentityRules.ToArray();
            if (rules.Count() > 0)
            {
                var firstRule = rules.First();
                if ((firstRule.IdentityFieldIds != null) && (firstRule.IdentityFieldIds.Count() > 0))
                {
                    uint key = firstRule.IdentityFieldIds.First();
                    object syncId = itemFieldsDictionary[key].Value;
                    // Find the row to update
                    if (_dataStore.GetBTRVRow(syncId, _outputDataModel) != null)
                    {
                        if (_dataStore.UpdateBTRVRow(newItemInfos, syncId))
                        {
                            // The new version is built from the data just written rather than
                            // re-read from the store.
                            keyAndUpdatedVersion = _dataStore.CreateItemFieldDictionary(newItemInfos);
                        }
                        else
                        {
                            keyAndUpdatedVersion = null;
                            // A null syncId is formatted as an empty key instead of throwing.
                            recoverableException = new Exception(string.Format("Unable to Update destination store for key:{0} (could be key unsync with data).", syncId != null ? syncId.ToString() : null));
                            recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(recoverableException));
                            if (OnlineLog.Logger != null)
                                OnlineLog.Error("AG_SYNC", "BTRBasicSyncProvider.UpdateItem - Btrv update failed.", recoverableException);
                        }

                        if (keyAndUpdatedVersion == null)
                        {
                            OnlineLog.Warning("BTRBasicSyncProvider.UpdateItem - no update version!");
                        }

                        commitKnowledgeAfterThisItem = false;
                        OnlineLog.Info("AG_SYNC", "BTRBasicSyncProvider.UpdateItem - End.");
                        // Returns early so that the not-found error below is recorded only when no
                        // row was found or the schema gave no identity field.
                        return;
                    }
                }
            }
            // The item is not there.  This could be a constraint conflict:
            // firing constraint conflict events and handling it here is outlined as an alternative in 
            // http://msdn.microsoft.com/en-us/library/microsoft.synchronization.synccallbacks.itemconstraint.aspx
            recoverableException = new Exception("BTRBasicSyncProvider.UpdateItem - End Item to update not found!");
            // Recording a recoverable error makes the framework skip this change and retry it in a
            // later session instead of failing the whole sync.
            recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(recoverableException));
            keyAndUpdatedVersion = null;
            OnlineLog.Error("AG_SYNC", "BTRBasicSyncProvider.UpdateItem - End with failure.", recoverableException);
            commitKnowledgeAfterThisItem = false;
        }

        public override void InsertItem(object itemData, IEnumerable<SyncId> changeUnitsToCreate,
            RecoverableErrorReportingContext recoverableErrorReportingContext, out ItemFieldDictionary keyAndUpdatedVersion,
            out bool commitKnowledgeAfterThisItem)
        {
            OnlineLog.Info("BTRBasicSyncProvider.InsertItem - Begin.");
            commitKnowledgeAfterThisItem = false;
            ItemTransfer itemTransfered = (ItemTransfer)itemData;
            object newItemInfos = itemTransfered.ItemData;
            object itemKey = itemTransfered.Id;
            Exception recoverableException = null;

            // Existence is checked by the transferred Id, not by the identity field in the schema.
            // A match sends the insert down the constraint-conflict path below.
            if (!_dataStore.Contains(itemTransfered.Id, _outputDataModel))
            {
                // InsertBTRVRow takes the row by ref, so the version dictionary is built from the
                // row as the store left it after inserting.
                if (_dataStore.InsertBTRVRow(ref newItemInfos))
                {
                    keyAndUpdatedVersion = _dataStore.CreateItemFieldDictionary(newItemInfos);

                }
                else
                {
                    keyAndUpdatedVersion = null;
                    recoverableException = new Exception(string.Format("Unable to insert row with key:{0} to destination store (could be key unsync with data)", itemKey.ToString()));
                    recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(recoverableException));
                    OnlineLog.Error("AG_SYNC", "BTRBasicSyncProvider.InsertItem - Btrv Insert failed.", recoverableException);
                }
            }
            else
            {
                OnlineLog.Warning(string.Format("BTRBasicSyncProvider.InsertItem - Unable to insert row with key:{0} to destination store (it already exist).\n", itemKey.ToString()));
                // The existing row is read back so its key and version can be reported as the
                // local item in a constraint conflict.
                object destinationConflictRow = _dataStore.GetBTRVRow(itemTransfered.Id, _outputDataModel);
                if (destinationConflictRow != null)
                {
                    ItemFieldDictionary destinationAndExpectedVersion = _dataStore.CreateItemFieldDictionary(destinationConflictRow);
                    if (destinationAndExpectedVersion != null)
                    {
                        // Reports a constraint conflict with the existing row. The ItemConstraint
                        // handler registered in the constructor then picks SourceWins, and the
                        // merge is done in MergeConstraintConflict.
                        recoverableErrorReportingContext.RecordConstraintError(destinationAndExpectedVersion);
                        keyAndUpdatedVersion = null;
                        OnlineLog.Info("BTRBasicSyncProvider.InsertItem - End with contrainst.");
                        return;
                    }
                }
                // Reached only when the row said to exist could not be read or turned into a
                // version. The change is then recorded as a recoverable error instead of a
                // constraint conflict.
                recoverableException = new Exception(string.Format("Unable to find constraint row with key:{0} to destination store (it already exist).\n", itemKey.ToString()));
                keyAndUpdatedVersion = null;
                recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(recoverableException));
            }

            if (keyAndUpdatedVersion == null)
            {
                OnlineLog.Warning("BTRBasicSyncProvider.InsertItem - no update version!");
            }

            OnlineLog.Info("BTRBasicSyncProvider.InsertItem - End.");
        }

        public override object LoadChangeData(ItemFieldDictionary keyAndExpectedVersion, IEnumerable<SyncId> changeUnitsToLoad,
            RecoverableErrorReportingContext recoverableErrorReportingContext)
        {
            OnlineLog.Info("AG_SYNC", "BTRBasicSyncProvider.LoadChangeData - Begin.");
            IDictionary<uint, ItemField> itemFieldsDictionary = (IDictionary<uint, ItemField>)keyAndExpectedVersion;

            object itemDataObject = null;

            // The identity value taken from the framework's key is used as the lookup key. It
            // stays null if the schema has no identity field.
            IdentityRule[] rules = MetadataSchema.IdentityRules.ToArray();
            if (rules.Count() > 0)
            {
                var firstRule = rules.First();
                if ((firstRule.IdentityFieldIds != null) && (firstRule.IdentityFieldIds.Count() > 0))
                {
                    uint key = firstRule.IdentityFieldIds.First();
                    itemDataObject = itemFieldsDictionary[key].Value;
                }
            }
            object sourceRow = _dataStore.GetBTRVRow(itemDataObject, _outputDataModel);

            if (sourceRow == null)
            {
                string itemKeyStr = itemDataObject.ToString();
                // Byte-array keys are shown as a number in the error text. BigInteger reads the
                // bytes little-endian, so {0x01, 0x02} becomes 1 + 2×256 = 513.
                if (itemDataObject is byte[])
                    itemKeyStr = new BigInteger(itemDataObject as byte[]).ToString();

                Exception recoverableException = new Exception(string.Format("Unable to get row with key:{0} from store (Metadata file/sync File corrupted)", itemKeyStr));
                recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(recoverableException));
                OnlineLog.Error("AG_SYNC", "BTRBasicSyncProvider.LoadChangeData - End with failure.", recoverableException);
                // Returning null after recording the error makes the framework skip this item for
                // the session.
                return null;
            }
            OnlineLog.Info("AG_SYNC", "BTRBasicSyncProvider.LoadChangeData - End.");
            // The store's sync id for the row becomes the ItemTransfer Id that the destination's
            // InsertItem uses in its Contains check.
            return new ItemTransfer(_dataStore.GetSyncId(sourceRow), sourceRow);
        }

        public void MergeConstraintConflict(object itemData, ConflictVersionInformation conflictVersionInformation,
            IEnumerable<SyncId> changeUnitsToMerge, ItemFieldDictionary localConflictingItem,
            ItemFieldDictionary keyAndExpectedVersion, RecoverableErrorReportingContext recoverableErrorReportingContext,
            out ItemFieldDictionary updatedKeyAndVersion)
        {
            OnlineLog.Info("AG_SYNC", "BTRBasicSyncProvider.MergeConstraintConflict - Begin.");
            ItemTransfer itemTransfered = (ItemTransfer)itemData;

            IdentityRule[] rules = MetadataSchema.IdentityRules.ToArray();
            object key = null;
            if (rules.Count() > 0)
            {
                var firstRule = rules.First();
                if ((firstRule.IdentityFieldIds != null) && (firstRule.IdentityFieldIds.Count() > 0))
                {
                    uint unicKey = firstRule.IdentityFieldIds.First();
                    // The key comes from localConflictingItem, the destination row that clashed,
                    // so the source data overwrites that existing row instead of creating a new
                    // one.
                    key = localConflictingItem[unicKey].Value;
                }
            }
            if (!_dataStore.UpdateBTRVRow(itemTransfered.ItemData, key))
            {
                updatedKeyAndVersion = null;
                Exception recoverableException = new Exception(string.Format("Unable to update store with transfered key:{0}", itemTransfered.Id.ToString()));

                recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(recoverableException));
                OnlineLog.Error("AG_SYNC", "BTRBasicSyncProvider.MergeConstraintConflict - Failed to merge conflict.", recoverableException);
            }
            else
                updatedKeyAndVersion = localConflictingItem;
            OnlineLog.Info("AG_SYNC", "BTRBasicSyncProvider.MergeConstraintConflict - End.");
        }

        public void ModifyAndInsertRemoteItem(object itemData, IEnumerable<SyncId> changeUnitsToCreate,
            RecoverableErrorReportingContext recoverableErrorReportingContext, out ItemFieldDictionary updatedKeyAndVersion
        )
        {
            // Only handling merges.  Handling merge constraint conflicts requires a new version of the item so that a corrected item
            // can be merged into the destination but local changes from the source are not reverted.
            recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(new Exception("Only handling merges")));
            // Records a recoverable error, so this resolution path leaves the item unchanged and
            // the change is retried later.
            updatedKeyAndVersion = null;
        }

        public void ModifyAndUpdateRemoteItem(object itemData,
            IEnumerable<SyncId> changeUnitsToUpdate, ItemFieldDictionary keyAndExpectedVersion,
            RecoverableErrorReportingContext recoverableErrorReportingContext, out ItemFieldDictionary updatedKeyAndVersion
        )
        {
            // Only handling update-update conflicts
            recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(new Exception("Only handling merges")));
            // Same behaviour as ModifyAndInsertRemoteItem: the change is recorded as recoverable
            // and no version is returned.
            updatedKeyAndVersion = null;
        }

        public void ModifyLocalItem(ItemFieldDictionary keyAndExpectedVersion,
            RecoverableErrorReportingContext recoverableErrorReportingContext, out ItemFieldDictionary updatedKeyAndVersion
        )
        {
            // Records a recoverable error, so local-item modification is not carried out.
            recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(new Exception("Only handling merges")));
            updatedKeyAndVersion = null;
        }

        public void ResolveLocalDeleteRemoteUpdateConflict(object itemData, IEnumerable<SyncId> changeUnitsToUpdate,
            RecoverableErrorReportingContext recoverableErrorReportingContext, out bool itemWasDeletedAsResultOfResolution,
            out ItemFieldDictionary updatedVersion
        )
        {
            OnlineLog.Info("AG_SYNC", "BTRBasicSyncProvider.ResolveLocalDeleteRemoteUpdateConflict - Begin.");
            ItemTransfer itemTransfered = (ItemTransfer)itemData;
            object source = itemTransfered.ItemData;
            object itemKey = itemTransfered.Id;

            // A local delete against a remote update is settled by inserting the remote row again,
            // which brings the item back on this replica.
            if (!_dataStore.InsertBTRVRow(ref source))
            {
                itemWasDeletedAsResultOfResolution = false;
                updatedVersion = null;
                Exception recoverableException = new Exception(string.Format("Unable to Update destination store for key:{0} (could be key unsync with data)", itemKey.ToString()));
                recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(recoverableException));
                OnlineLog.Error("AG_SYNC", "BTRBasicSyncProvider.ResolveLocalDeleteRemoteUpdateConflict - Insert failed.", recoverableException);
            }
            else
            {
                // The item exists after a successful insert, so it is reported as not deleted.
                itemWasDeletedAsResultOfResolution = false;
                // Unlike InsertItem, the version here comes from
                // Extensions.CreateItemFieldDictionary, not from the _dataStore instance method.
                updatedVersion = Extensions.CreateItemFieldDictionary(source);
            }
            if (updatedVersion == null)
            {
                OnlineLog.Warning("BTRBasicSyncProvider.ResolveLocalDeleteRemoteUpdateConflict - no update version!");
            }
            OnlineLog.Info("AG_SYNC", "BTRBasicSyncProvider.ResolveLocalDeleteRemoteUpdateConflict - End.");
        }

        public void ResolveLocalUpdateRemoteDeleteConflict(ItemFieldDictionary keyAndExpectedVersion,
           RecoverableErrorReportingContext recoverableErrorReportingContext, out bool itemWasDeletedAsResultOfResolution)
        {
            // Only handling update-update conflicts
            recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(new Exception("Only handling update-update conflicts")));
            // Reports the item as not deleted and records a recoverable error, so a local update
            // against a remote delete keeps the local row.
            itemWasDeletedAsResultOfResolution = false;
        }

        public void ResolveUpdateUpdateConflict(object itemData, IEnumerable<SyncId> changeUnitsToMerge,
            IEnumerable<SyncId> changeUnitsToUpdate, ItemFieldDictionary keyAndExpectedVersion,
            RecoverableErrorReportingContext recoverableErrorReportingContext, out ItemFieldDictionary updatedVersion
        )
        {
            OnlineLog.Info("AG_SYNC", "BTRBasicSyncProvider.ResolveUpdateUpdateConflict - Begin.");
            ItemTransfer itemTransfered = (ItemTransfer)itemData;
            IDictionary<uint, ItemField> itemFieldsDictionary = (IDictionary<uint, ItemField>)keyAndExpectedVersion;
            Exception recoverableException = null;

            // a principal sync key should always be unique to identify sync entities 
            IdentityRule[] rules = MetadataSchema.IdentityRules.ToArray();
            if (rules.Count() > 0)
            {
                var firstRule = rules.First();
                if ((firstRule.IdentityFieldIds != null) && (firstRule.IdentityFieldIds.Count() > 0))
                {
                    uint key = firstRule.IdentityFieldIds.First();
                    // The identity value from the expected version picks the local row, and the
                    // remote data is written over it.
                    object syncId = itemFieldsDictionary[key].Value;
                    // Find the row to update
                    if (_dataStore.UpdateBTRVRow(itemTransfered.ItemData, syncId))
                    {
                        // The expected version is returned as the updated version because the
                        // identity key does not change on overwrite.
                        updatedVersion = keyAndExpectedVersion;
                    }
                    else
                    {
                        updatedVersion = null;

                        recoverableException = new Exception(string.Format("Unable to solve update conflict with transfered key:{0}", itemTransfered.Id.ToString()));
                        recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(recoverableException));
                        OnlineLog.Error("BTRBasicSyncProvider.ResolveUpdateUpdateConflict - Failed to solve conflict.", recoverableException);
                    }
                }
                else
                {
                    updatedVersion = null;
                    // Both schema branches record the same error, because without an identity
                    // field there is no key to update by.
                    recoverableException = new Exception("Unexpected Error Bad schema.");
                    recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(recoverableException));
                    OnlineLog.Error("BTRBasicSyncProvider.ResolveUpdateUpdateConflict - End with Error", recoverableException);
                }
            }
            else
            {
                updatedVersion = null;
                recoverableException = new Exception("Unexpected Error Bad schema.");
                recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(recoverableException));
                OnlineLog.Error("BTRBasicSyncProvider.ResolveUpdateUpdateConflict - End with Error", recoverableException);
            }

            if (updatedVersion == null)
            {
                OnlineLog.Warning("BTRBasicSyncProvider.ResolveUpdateUpdateConflict - no update version!");
            }
            OnlineLog.Info("BTRBasicSyncProvider.ResolveUpdateUpdateConflict - End.");
        }

        public override void EndSession()
        {
            // Ends a session by disposing the metadata store that GetMetadataStore opened.
            CloseMetadataStore();
        }

        public override void EnumerateItems(FullEnumerationContext context)
        {
            // Reports every row of the output model at once. With full enumeration, the framework
            // compares these against the metadata store to find inserts, updates and deletes.
            var items = _dataStore.CreateItemFieldsDictionary(_outputDataModel);
            context.ReportItems(items);
        }

        public override MetadataStore GetMetadataStore(out SyncId replicaId, out CultureInfo culture)
        {
            // Opens a store on each call. EndSession is expected to close it before the next
            // session opens another.
            InitializeMetadataStore();
            replicaId = ReplicaId;
            culture = CultureInfo.CurrentCulture;
            return _metadataStore;
        }

        #endregion Methods 

        #region Helpers (5) 

        private void InitializeMetadataStore()
        {
            // Reading ReplicaId here makes the replica id file exist before the metadata file is
            // created or opened.
            var replicaId = ReplicaId;
            if (!File.Exists(_replicaMetadataFile))
            {
                // The metadata file is created on the first sync and reopened afterwards. Deleting
                // it loses all change tracking for this replica.
                _metadataStore = SqlMetadataStore.CreateStore(_replicaMetadataFile);
            }
            else
            {
                _metadataStore = SqlMetadataStore.OpenStore(_replicaMetadataFile);
            }

        }

        private void CloseMetadataStore()
        {
            if (_metadataStore != null)
                _metadataStore.Dispose();
            // Nulling the field lets EndSession and CleanupDeletedItems call this repeatedly
            // without disposing the store twice.
            _metadataStore = null;
        }

        private static SyncId GetReplicaIdFromFile(string replicaIdFile)
        {
            SyncId replicaId;

            if (File.Exists(replicaIdFile))
            {
                // Read replica id from file
                replicaId = ReadReplicaIdFromFile(replicaIdFile);
            }
            else
            {
                // Generate new replica id and persist to file
                replicaId = new SyncId(Guid.NewGuid());
                // The new id is saved immediately, so later runs reuse it and this data file keeps
                // one replica identity.
                WriteReplicaIdToFile(replicaIdFile, replicaId);
            }

            return replicaId;
        }
        private static void WriteReplicaIdToFile(string file, SyncId replicaId)
        {
            // FileMode.Create overwrites any existing file. Any serialization failure is logged
            // and rethrown, and the finally block always closes the stream.
            FileStream replicaIdFileStream = new FileStream(file, FileMode.Create);
            BinaryFormatter serializer = new BinaryFormatter();
            try
            {
                serializer.Serialize(replicaIdFileStream, replicaId);
            }
            catch (SerializationException e)
            {
                Console.WriteLine("Failed to serialize replica id to file. Reason: " + e.Message);
                throw;
            }
            finally
            {
                replicaIdFileStream.Close();
            }
        }

        private static SyncId ReadReplicaIdFromFile(string file)
        {
            FileStream replicaIdFileStream = new FileStream(file, FileMode.Open);
            SyncId replicaId = null;
            BinaryFormatter serializer = new BinaryFormatter();
            // The binder limits deserialization to types from the Microsoft.Synchronization
            // assembly, so the file can only produce sync types such as SyncId.
            serializer.Binder = new ReplicaIdBinder();
            try
            {
                // The cast throws InvalidCastException if the file holds a different
                // Microsoft.Synchronization type. Only SerializationException gets the console
                // message.
                replicaId = (SyncId)serializer.Deserialize(replicaIdFileStream);
            }
            catch (SerializationException e)
            {
                Console.WriteLine("Failed to deserialize replica id from file. Reason: " + e.Message);
                throw;
            }
            finally
            {
                replicaIdFileStream.Close();
            }
            return replicaId;
        }

        private sealed class ReplicaIdBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // The trailing comma in the prefix matches the exact assembly name, so assemblies
                // such as Microsoft.Synchronization.MetadataStorage are rejected. Resolution
                // throws if the type cannot be loaded.
                if (assemblyName != null && assemblyName.StartsWith("Microsoft.Synchronization,", StringComparison.Ordinal))
                    return Type.GetType(typeName + ", " + assemblyName, true);
                throw new SerializationException("Unexpected type in replica id file: " + typeName);
            }
        }
        #endregion Helpers 
    }

    /// <summary>
    /// Carries a row between providers. Id is the store's sync id for the row and ItemData is the
    /// row itself, as created by LoadChangeData.
    /// </summary>
    public class ItemTransfer
    {
        #region Fields (2) 

        /// <summary>
        /// The entity's globally unique id
        /// </summary>
        private object _id;

        /// <summary>
        /// The full data of the item
        /// </summary>
        private object _itemData;

        #endregion Fields 

        #region Constructors (1) 

        /// <summary>
        /// Constructs a new ItemTransfer object with the specified parameters
        /// </summary>
        /// <param name="id">The globally unique id of the item.  Must be unique across all
        /// data sources and must be constant throughout the life of the item.</param>
        /// <param name="itemData">The complete data for the item</param>
        public ItemTransfer(object id, object itemData)
        {
            this._id = id;
            this._itemData = itemData;
            // Logging calls ToString, which reads both fields, so the fields must be assigned
            // before this line.
            OnlineLog.Info("AG_SYNC", string.Format("ItemTransfer.ItemTransfer - new Item transfer {0}", ToString()));
        }

        #endregion Constructors 

        #region Properties (2) 

        /// <summary>
        /// Gets the id of the item
        /// </summary>
        public object Id
        {
            get { return _id; }
        }

        /// <summary>
        /// Gets the full item data
        /// </summary>
        public object ItemData
        {
            get { return _itemData; }
        }

        #endregion Properties 

        #region Methods (1) 

        // Public Methods (1) 

        public override string ToString()
        {
            // Null members are passed to string.Format as null and appear as empty text. For
            // example, a null id with data "row" gives "id: ; row".
            return string.Format("id: {0}; {1}", _id != null ? _id.ToString() : null, _itemData != null ? _itemData.ToString() : null);
        }

        #endregion Methods 
    }
}
