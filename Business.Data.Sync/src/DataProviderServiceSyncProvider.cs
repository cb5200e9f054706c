/*
 * Adapts an IBaseDataProvider to the Microsoft Sync Framework simple-provider model using anchor
 * enumeration, so its rows can be synchronized with another replica. The constructor derives a
 * work folder and two file paths per provider, one for the SQL metadata store and one for the
 * replica id. GetMetadataStore opens that store for a session and EndSession disposes it. Outgoing
 * changes come from the data provider's anchor and change list, and LoadChangeData wraps each row
 * in an ItemTransfer that the destination's InsertItem, UpdateItem and resolver methods unwrap.
 * Items are located through the first field of the first identity rule in the data provider's
 * metadata schema, and every conflict is resolved by merging, which here writes the incoming data
 * over the local row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Synchronization;
using Microsoft.Synchronization.MetadataStorage;
using Microsoft.Synchronization.SimpleProviders;
using Online.Framework;
using JaSyncProviderServices;
using System.Globalization;
using Business.Data.Sync.Helpers;
using System.Data.Entity;
using System.Numerics;

namespace Business.Data.Sync
{
    /// <summary>
    /// Implements both resolver interfaces itself, so the Merge actions chosen by the two event
    /// handlers send conflicts to the resolver methods further down in this same class.
    /// </summary>
    public class DataProviderServiceSyncProvider : AnchorEnumerationSimpleSyncProvider, ISimpleSyncProviderConcurrencyConflictResolver, ISimpleSyncProviderConstraintConflictResolver
    {
        // Increment this whenever you make metadata format changes.
        private const short PROVIDER_VERSION = 1;

        private SqlMetadataStore _metadataStore;                        // Associated SQL Metadata store
        /// <summary>
        /// Built from the work folder, the data provider's full type name, an optional doctor id
        /// and the suffix '.Metadata'. InitializeMetadataStore opens or creates the store at this
        /// path.
        /// </summary>
        private string _replicaMetadataFile;
        private string _replicaIdFile;                           // Path to the file that contains replica id
        private SyncId _replicaId;                                  // Read this file at StartSession and set it here
        /// <summary>
        /// Set once in the constructor: item ids are 24 bytes and replica ids are 16 bytes. The 16
        /// matches the GUID replica ids that GetReplicaIdFromFile creates.
        /// </summary>
        private SyncIdFormatGroup _idFormats;

        /// <summary>
        /// Source and target of every row read and write. Each sync operation below delegates its
        /// data access to this object.
        /// </summary>
        private IBaseDataProvider _dataProvider;
        /// <summary>
        /// Filled by MetadataSchema on first use and then reused for the provider's lifetime.
        /// </summary>
        private ItemMetadataSchema _schema;

        public DataProviderServiceSyncProvider(IBaseDataProvider context)
        {                       
            _dataProvider = context;

            // The work folder starts at the application data path. When that path is empty or does
            // not exist, a fixed folder under CommonApplicationData is used instead; otherwise a
            // Sync subfolder of it is used. Either folder is created if it is missing.
            string _sqlIdeWindowSyncWorkDir = Online.Framework.ApplicationHelper.CyvelixDataPath();

            if (string.IsNullOrEmpty(_sqlIdeWindowSyncWorkDir) || !Directory.Exists(_sqlIdeWindowSyncWorkDir))
            {
                _sqlIdeWindowSyncWorkDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Cyvelix Software\CyvelixSyncService\Data\";

                if (!Directory.Exists(_sqlIdeWindowSyncWorkDir))
                {
                    Directory.CreateDirectory(_sqlIdeWindowSyncWorkDir);
                }
            }
            else
            {
                _sqlIdeWindowSyncWorkDir += @"\Sync\";

                if (!Directory.Exists(_sqlIdeWindowSyncWorkDir))
                {
                    Directory.CreateDirectory(_sqlIdeWindowSyncWorkDir);
                }
            }

            // Both paths share one stem, the data provider's full type name, so each provider type
            // gets its own pair of files in the work folder. The two paths differ only by the
            // suffixes added below.
            _replicaMetadataFile = _sqlIdeWindowSyncWorkDir + context.GetType().ToString();
            _replicaIdFile = _sqlIdeWindowSyncWorkDir + context.GetType().ToString();

            // The first cast that matches supplies DoctorId, and a value above -1 is appended so
            // that each doctor gets separate files. Example: a channel provider with DoctorId 7
            // gives '<folder><TypeName>7.Metadata' and '<folder><TypeName>7.Replicaid'. With
            // DoctorId -1, or with any other provider type, no number is added.
            int doctorId = 0;
            if ((((context as RdvDataChannelProvider) != null) && ((doctorId = (context as RdvDataChannelProvider).DoctorId) > -1)) ||
                (((context as RdvHoraireDataChannelProvider) != null) && ((doctorId = (context as RdvHoraireDataChannelProvider).DoctorId) > -1)) ||
                (((context as RdvTypeDataChannelProvider) != null) && ((doctorId = (context as RdvTypeDataChannelProvider).DoctorId) > -1)) ||
                (((context as RdvExtraWorkTimeChannelProvider) != null) && ((doctorId = (context as RdvExtraWorkTimeChannelProvider).DoctorId) > -1)))
            {
                _replicaMetadataFile += doctorId.ToString();
                _replicaIdFile += doctorId.ToString();
            }

            _replicaMetadataFile += ".Metadata";
            _replicaIdFile += ".Replicaid";

            // Fixed-length formats. A replica id that does not fit these lengths cannot be used
            // with this provider's metadata.
            _idFormats = new SyncIdFormatGroup();
            _idFormats.ItemIdFormat.IsVariableLength = false;
            _idFormats.ItemIdFormat.Length = 24;
            _idFormats.ReplicaIdFormat.IsVariableLength = false;
            _idFormats.ReplicaIdFormat.Length = 16;

            // On constraint and concurrency conflicts, changes are merged through the resolver interfaces below.
            base.ItemConstraint += new EventHandler<SimpleSyncItemConstraintEventArgs>(this.DataProviderServiceSyncProvider_ItemConstraint);
            base.ItemConflicting += new EventHandler<SimpleSyncItemConflictingEventArgs>(this.DataProviderServiceSyncProvider_ItemConflicting);
        }

        /// <summary>
        /// Chooses Merge for every concurrency conflict, so the framework hands each one to the
        /// concurrency resolver methods of this class.
        /// </summary>
        private void DataProviderServiceSyncProvider_ItemConflicting(object sender, SimpleSyncItemConflictingEventArgs e)
        {
            e.SetResolutionAction(ConflictResolutionAction.Merge);
        }

        /// <summary>
        /// Chooses Merge for every constraint conflict, which leads to MergeConstraintConflict.
        /// This is why the Modify* resolver methods only record errors.
        /// </summary>
        private void DataProviderServiceSyncProvider_ItemConstraint(object sender, SimpleSyncItemConstraintEventArgs e)
        {
            e.SetResolutionAction(ConstraintConflictResolutionAction.Merge);
        }

        //
        // ISyncProvider implementation
        //
        // Once ReplicaId has been read, we need to read the ReplicaId for this provider from the file.
        // A simpler alternative is to call the static method on SimpleSyncProviderUtils to get the 
        // provider ReplicaId without fully initializing the provider.
        public SyncId ReplicaId
        {
            get
            {
                // Loaded lazily. The first read creates and saves a new GUID id when the file is
                // missing, so the id stays the same across runs for as long as that file exists.
                if (_replicaId == null)
                {
                    _replicaId = GetReplicaIdFromFile(_replicaIdFile);                    
                }
                return _replicaId;
            }
        }

        public override SyncIdFormatGroup IdFormats
        {
            get { return _idFormats; }
        }

        // Opens a replica for participation in synchronization. Called once each time sync is run.
        // Users must override at least one of the versions of this method.
        public override void BeginSession()
        {
        }

        // Provide the provider with the metadata, ReplicaId and a CultureInfo.
        public override MetadataStore GetMetadataStore(out SyncId replicaId, out CultureInfo culture)
        {
            // The store is opened again on each call and released in EndSession, so each session
            // holds one store handle in _metadataStore.
            InitializeMetadataStore();
            replicaId = ReplicaId;
            culture = CultureInfo.CurrentCulture;
            return _metadataStore;
        }

        // version of the provider 
        public override short ProviderVersion
        {
            get { return PROVIDER_VERSION; }
        }

        //
        // ISimpleSyncProvider implementation
        //
        public override ItemMetadataSchema MetadataSchema
        {
            get
            {
                if (_schema == null)
                {
                    // Cached after the first call. LoadChangeData, UpdateItem, DeleteItem and the
                    // resolvers all read IdentityRules from this schema.
                    _schema = _dataProvider.GetMetadataSchema();
                }
                return _schema;
            }
        }

        public override void EnumerateChanges(byte[] anchor, AnchorEnumerationContext context)
        {
            OnlineLog.Info("DataProviderServiceSyncProvider.EnumerateChanges - Begin.");
            // The current anchor is taken before the changes are read. Anything written between the
            // two calls may be reported again on the next run, but it does not fall behind the anchor.
            byte[] CurrentAnchor = _dataProvider.GetAnchor();
            // The anchor the framework passes in is handed straight to the data provider, which
            // decides which rows have changed since that anchor.
            List<Microsoft.Synchronization.SimpleProviders.LocalItemChange> Changes = _dataProvider.GetItemChanges(anchor);
            try
            {
                context.ReportChanges(Changes, CurrentAnchor);
            }
            catch(Exception e)
            {
                // On failure, the changes and the anchor are logged and the exception is not
                // rethrown, so EnumerateChanges returns normally after logging.
                foreach (Microsoft.Synchronization.SimpleProviders.LocalItemChange item in Changes)
                {
                    OnlineLog.Error(String.Format("change type : {0}", item.LocalItemChangeType.ToString()));
                    OnlineLog.Error(String.Format("change type : {0}", item.KeyAndVersion.Values.Count.ToString()));
                }
                if (CurrentAnchor != null)
                {
                    // For the log message only, the first eight bytes of the anchor are read as
                    // DateTime ticks. The anchor itself is not changed.
                    Int64 anchorConvert = BitConverter.ToInt64(CurrentAnchor, 0);
                    DateTime CurrentDate = new DateTime(anchorConvert);
                    OnlineLog.Error(String.Format("anchor : {0}",CurrentDate.ToString()));
                }
                OnlineLog.Error(e.GetType().ToString());
                OnlineLog.Error("DataProviderServiceSyncProvider.EnumerateChanges - Unexpected error.", e);
                OnlineLog.Error(e.StackTrace.ToString());
            }
            OnlineLog.Info("DataProviderServiceSyncProvider.EnumerateChanges - End.");
        }

        public override byte[] GetEnumerationAnchor()
        {
            // Uses the same anchor source as EnumerateChanges.
            return _dataProvider.GetAnchor();
        }

        public override object LoadChangeData(ItemFieldDictionary keyAndExpectedVersion,
            IEnumerable<SyncId> changeUnitsToLoad,
            RecoverableErrorReportingContext recoverableErrorReportingContext)
        {
            OnlineLog.Info("DataProviderServiceSyncProvider.LoadChangeData - Begin.");
            // The identity is the value of the first field of the first identity rule in the
            // schema. With no rule, or a rule with no field, identity stays null and is passed to
            // Get as it is.
            IDictionary<uint, ItemField> ItemId = keyAndExpectedVersion;
            object identity = null;
            var identityRules = MetadataSchema.IdentityRules.ToArray();
            if (identityRules.Count() > 0)
            {
                IdentityRule identityRule = identityRules.First();
                if (identityRule.IdentityFieldIds != null && identityRule.IdentityFieldIds.Count() > 0)
                {
                    UInt32 tmp = identityRule.IdentityFieldIds.First();
                    identity = ItemId[tmp].Value;
                }
            }
            Object value = _dataProvider.Get(identity);
            if (value == null)
            {
                String key;
                // A byte-array key is logged as a BigInteger, read little-endian and signed: the
                // bytes {0x01, 0x02} give 513.
                if (identity is byte[])
                {
                    BigInteger bintmp = new BigInteger(identity as byte[]);                  
                    key = bintmp.ToString();
                }
                else
                    key = identity.ToString();
                Exception exp = new Exception(String.Format("Unable to get row with key:{0} from store (Metadata file/sync File probably corrupted)", key));                
                // The error is recorded and null is returned instead of throwing, so the session
                // can go on with the other items.
                recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(exp));
                OnlineLog.Error("DataProviderServiceSyncProvider.LoadChangeData", exp.Message);
                return null;
            }
            OnlineLog.Info("DataProviderServiceSyncProvider.LoadChangeData - End.");
            // The ItemTransfer carries value.GetSyncId() as Id and the row as ItemData.
            // InsertItem, UpdateItem and the resolvers cast itemData back to this type and read
            // both parts.
            return new ItemTransfer(value.GetSyncId(), value);
        }

        public override void InsertItem(object itemData,
            IEnumerable<SyncId> changeUnitsToCreate,
            RecoverableErrorReportingContext recoverableErrorReportingContext,
            out ItemFieldDictionary keyAndUpdatedVersion,
            out bool commitKnowledgeAfterThisItem)
        {
            OnlineLog.Info("DataProviderServiceSyncProvider.InsertItem - Begin.");
            // Stays false on every failure path, so knowledge is committed only after a row has
            // been written.
            commitKnowledgeAfterThisItem = false;

            ItemTransfer itemTransfer = ((ItemTransfer)itemData);

            object _itemData = itemTransfer.ItemData;
            object key = itemTransfer.Id;

            RecoverableErrorData recoverableError = null;
            object existingString = null;

            // Contains returns null when the key is absent, a RecoverableErrorData on failure, or
            // otherwise a value that Get accepts to fetch the local row. The three branches below
            // follow these three outcomes.
            if ((existingString = _dataProvider.Contains(key)) == null)
            {
                keyAndUpdatedVersion = null;
                object result = _dataProvider.Insert(_itemData);
                if (result != null)
                {
                    // After a successful Insert the row is looked up again by key, so the version
                    // dictionary returned comes from the stored row rather than from the incoming
                    // data.
                    existingString = _dataProvider.Contains(key);
                    if (existingString != null && existingString.GetType() != typeof(RecoverableErrorData))
                    {
                        result = _dataProvider.Get(existingString);
                        if (result != null)
                        {
                            keyAndUpdatedVersion = result.CreateItemFieldDictionary();
                            OnlineLog.Info("DataProviderServiceSyncProvider.InsertItem - End.");
                            commitKnowledgeAfterThisItem = true;
                            return;
                        }
                    }
                    else if (existingString != null)
                        recoverableError = (RecoverableErrorData)existingString;
                }
            }
            else if (existingString.GetType() != typeof(RecoverableErrorData))
            {
                // A key that already exists is first offered to UpdateIfDeleted. A non-null result
                // means the stored row was rewritten with the incoming data, and its version is
                // returned.
                object UpdatedString = _dataProvider.UpdateIfDeleted(key, _itemData);
                if (UpdatedString != null)
                {
                    keyAndUpdatedVersion = UpdatedString.CreateItemFieldDictionary();
                    OnlineLog.Info("DataProviderServiceSyncProvider.InsertItem - End Update a previously deleted.");
                    commitKnowledgeAfterThisItem = true;
                    return;
                }

                object targetString = _dataProvider.Get(existingString);
                if (targetString != null)
                {
                    ItemFieldDictionary targetPrimaryKey = targetString.CreateItemFieldDictionary();
                    if (targetPrimaryKey != null)
                    {
                        // Otherwise the existing row's key is reported as a constraint conflict.
                        // The ItemConstraint handler chooses Merge, and the framework then calls
                        // MergeConstraintConflict with this row as localConflictingItem.
                        recoverableErrorReportingContext.RecordConstraintError(targetPrimaryKey);
                        keyAndUpdatedVersion = null;
                        OnlineLog.Info("DataProviderServiceSyncProvider.InsertItem - End with contrainst.");
                        return;
                    }
                }
            }
            else
                recoverableError = (RecoverableErrorData)existingString;
            // Reached when Insert, the second lookup or Get returns null, when Contains failed, or
            // when the existing row cannot be read. Exactly one recoverable error is recorded on
            // this path.
            keyAndUpdatedVersion = null;
            Exception exp = new Exception(String.Format("Unable to insert row with key:{0} to destination store (could be key unsync with data)\n", (key != null ? key.GetFriendlyForLog() : null)));            
            if (recoverableError == null)
                recoverableError = new RecoverableErrorData(exp);
            recoverableErrorReportingContext.RecordRecoverableErrorForChange(recoverableError);
            OnlineLog.Error("DataProviderServiceSyncProvider.InsertItem - ", exp);
            return;
        }

        public override void UpdateItem(object itemData,
            IEnumerable<SyncId> changeUnitsToUpdate,
            ItemFieldDictionary keyAndExpectedVersion,
            RecoverableErrorReportingContext recoverableErrorReportingContext,
            out ItemFieldDictionary keyAndUpdatedVersion,
            out bool commitKnowledgeAfterThisItem)
        {
            commitKnowledgeAfterThisItem = false;
            OnlineLog.Info("DataProviderServiceSyncProvider.UpdateItem - Begin.");
            ItemTransfer itemTransfer = ((ItemTransfer)itemData);
            Object _itemData = itemTransfer.ItemData;
            object _key = itemTransfer.Id;
            Exception exp = null;
            // The item is located by the identity field of keyAndExpectedVersion, which is the
            // local key the framework expects, not by the transferred Id.
            IDictionary<uint, ItemField> ItemId = keyAndExpectedVersion;
            var identityRules = MetadataSchema.IdentityRules.ToArray();
            if (identityRules.Count() > 0)
            {
                IdentityRule identityRule = identityRules.First();
                if (identityRule.IdentityFieldIds != null && identityRule.IdentityFieldIds.Count() > 0)
                {
                    UInt32 tmp = identityRule.IdentityFieldIds.First();
                    object identity = ItemId[tmp].Value;
                    // UpdateAndResult returns the updated row or null. On success, the row's
                    // ItemFieldDictionary becomes the new local version.
                    object result = _dataProvider.UpdateAndResult(identity, _itemData);
                    if (result != null)
                    {
                        keyAndUpdatedVersion = result.CreateItemFieldDictionary();
                        OnlineLog.Info("DataProviderServiceSyncProvider.UpdateItem - End.");
                        commitKnowledgeAfterThisItem = true;
                        return;
                    }
                    else
                    {
                        keyAndUpdatedVersion = null;
                        exp = new Exception(String.Format("Unable to Update destination store for key:{0} (could be key unsync with data)", (identity != null ? identity.GetFriendlyForLog() : null)));
                        recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(exp));
                        OnlineLog.Error("DataProviderServiceSyncProvider.UpdateItem - End with Error", exp);
                        return;
                    }
                }
            }
            // Reached only when the schema has no identity rule or its first rule lists no field.
            exp = new Exception("Error Bad schema.");
            recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(exp));
            keyAndUpdatedVersion = null;
            OnlineLog.Error("DataProviderServiceSyncProvider.UpdateItem - End with Error", exp);
            return;
        }

        public override void DeleteItem(ItemFieldDictionary keyAndExpectedVersion,
            RecoverableErrorReportingContext recoverableErrorReportingContext,
            out bool commitKnowledgeAfterThisItem)
        {
            OnlineLog.Info("DataProviderServiceSyncProvider.DeleteItem - Begin.");
            IDictionary<uint, ItemField> ItemId = keyAndExpectedVersion;
            var identityRules = MetadataSchema.IdentityRules.ToArray();
            Exception exp = null;
            commitKnowledgeAfterThisItem = false;
            if (identityRules.Count() > 0)
            {
                IdentityRule identityRule = identityRules.First();
                if (identityRule.IdentityFieldIds != null && identityRule.IdentityFieldIds.Count() > 0)
                {
                    UInt32 tmp = identityRule.IdentityFieldIds.First();
                    object identity = ItemId[tmp].Value;
                    // When Delete returns false, commitKnowledgeAfterThisItem is still set to
                    // true. The delete therefore counts as applied, while a recoverable error
                    // records that the row was missing.
                    if (_dataProvider.Delete(identity) == false)
                    {
                        exp = new Exception("Item not found in the store");
                        recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(exp));
                        OnlineLog.Error("DataProviderServiceSyncProvider.DeleteItem - End with error.", exp);
                    }
                    commitKnowledgeAfterThisItem = true;
                    OnlineLog.Info("DataProviderServiceSyncProvider.DeleteItem - End.");
                    return;
                }
            }
            else
            {
                exp = new Exception("Unexpected Error Bad schema.");
                recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(exp));
                OnlineLog.Error("DataProviderServiceSyncProvider.UpdateItem - End with Error", exp);
            }
        }

        public override void EndSession()
        {
            // Disposes the store opened by GetMetadataStore.
            CloseMetadataStore();            
        }

        //
        // ISimpleSyncProvider implementation
        // for concurrency conflicts
        public void ResolveLocalDeleteRemoteUpdateConflict(object itemData,
            IEnumerable<SyncId> changeUnitsToUpdate,
            RecoverableErrorReportingContext recoverableErrorReportingContext,
            out bool itemWasDeletedAsResultOfResolution,
            out ItemFieldDictionary updatedVersion)
        {
            OnlineLog.Info("DataProviderServiceSyncProvider.ResolveLocalDeleteRemoteUpdateConflict - Begin.");
            // Here the local row was deleted. The transferred Id, not an identity field, is used
            // to write the remote data back into the store.
            ItemTransfer itemTransfer = ((ItemTransfer)itemData);
            Object _itemData = itemTransfer.ItemData;
            object _key = itemTransfer.Id;
            object result = _dataProvider.UpdateAndResult(_key, _itemData);
            if (result != null)
            {
                // A successful write keeps the item and returns its new version.
                itemWasDeletedAsResultOfResolution = false;
                updatedVersion = result.CreateItemFieldDictionary();
                OnlineLog.Info("DataProviderServiceSyncProvider.ResolveLocalDeleteRemoteUpdateConflict - End.");
                return;
            }
            // If the write fails, the item is reported as deleted, which leaves the local deletion
            // in place.
            itemWasDeletedAsResultOfResolution = true;
            updatedVersion = null;
            Exception exp = new Exception(String.Format("Unable to Update destination store for key:{0} (could be key unsync with data)", (_key != null ? _key.ToString() : null)));
            recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(exp));
            OnlineLog.Error("DataProviderServiceSyncProvider.ResolveLocalDeleteRemoteUpdateConflict - End with Error.", exp);
        }

        public void ResolveLocalUpdateRemoteDeleteConflict(ItemFieldDictionary keyAndExpectedVersion,
            RecoverableErrorReportingContext recoverableErrorReportingContext,
            out bool itemWasDeletedAsResultOfResolution)
        {
            OnlineLog.Info("DataProviderServiceSyncProvider.ResolveLocalUpdateRemoteDeleteConflict - Begin.");
            // Resolves by applying the remote delete through DeleteItem. DeleteItem's commit flag
            // lands in the out parameter and is then overwritten, so the item is reported as
            // deleted even when Delete found nothing.
            DeleteItem(keyAndExpectedVersion, recoverableErrorReportingContext, out itemWasDeletedAsResultOfResolution);
            itemWasDeletedAsResultOfResolution = true;
            OnlineLog.Info("DataProviderServiceSyncProvider.ResolveLocalUpdateRemoteDeleteConflict - End.");
        }

        public void ResolveUpdateUpdateConflict(object itemData,
            IEnumerable<SyncId> changeUnitsToMerge,
            IEnumerable<SyncId> changeUnitsToUpdate,
            ItemFieldDictionary keyAndExpectedVersion,
            RecoverableErrorReportingContext recoverableErrorReportingContext,
            out ItemFieldDictionary updatedVersion)
        {
            OnlineLog.Info("DataProviderServiceSyncProvider.ResolveUpdateUpdateConflict - Begin.");
            ItemTransfer itemTransfer = ((ItemTransfer)itemData);
            IDictionary<uint, ItemField> ItemId = keyAndExpectedVersion;
            var identityRules = MetadataSchema.IdentityRules.ToArray();
            Exception exp = null;
            if (identityRules.Count() > 0)
            {
                IdentityRule identityRule = identityRules.First();
                if (identityRule.IdentityFieldIds != null && identityRule.IdentityFieldIds.Count() > 0)
                {
                    UInt32 tmp = identityRule.IdentityFieldIds.First();
                    object identity = ItemId[tmp].Value;
                    // The incoming ItemData replaces the local row found by the expected-version
                    // identity. The change-unit lists are not consulted, so the merge replaces the
                    // whole row.
                    object result = _dataProvider.UpdateAndResult(identity, itemTransfer.ItemData);
                    if (result == null)
                    {
                        updatedVersion = null;
                        exp = new Exception(String.Format("Unable to solve update conflict with transfered key:{0}", itemTransfer?.Id?.ToString()));
                        recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(exp));
                        OnlineLog.Error("DataProviderServiceSyncProvider.ResolveUpdateUpdateConflict - End with Error.", exp);
                        return;
                    }
                    else
                    {
                        updatedVersion = result.CreateItemFieldDictionary();
                        OnlineLog.Info("DataProviderServiceSyncProvider.ResolveUpdateUpdateConflict - End.");
                        return;
                    }
                }
                else
                {
                    updatedVersion = null;
                    exp = new Exception("Unexpected Error Bad schema.");
                    recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(exp));
                    OnlineLog.Error("DataProviderServiceSyncProvider.ResolveUpdateUpdateConflict - End with Error", exp);
                    return;
                }
            }
            // Reached when the schema has no identity rule at all.
            updatedVersion = null;
            exp = new Exception("Unexpected Error Bad schema.");
            recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(exp));
            OnlineLog.Error("DataProviderServiceSyncProvider.ResolveUpdateUpdateConflict - End with Error", exp);
            return;
        }

        public void MergeConstraintConflict(object itemData,
            ConflictVersionInformation conflictVersionInformation,
            IEnumerable<SyncId> changeUnitsToMerge,
            ItemFieldDictionary localConflictingItem,
            ItemFieldDictionary keyAndExpectedVersion,
            RecoverableErrorReportingContext recoverableErrorReportingContext,
            out ItemFieldDictionary updatedKeyAndVersion)
        {
            OnlineLog.Info("DataProviderServiceSyncProvider.MergeConstraintConflict - Begin.");
            ItemTransfer itemTransfer = ((ItemTransfer)itemData);
            Object _itemData = itemTransfer.ItemData;
            object _key = itemTransfer.Id;            
            var identityRules = MetadataSchema.IdentityRules.ToArray();            
            object identity = null;
            if (identityRules.Count() > 0)
            {
                IdentityRule identityRule = identityRules.First();
                if (identityRule.IdentityFieldIds != null && identityRule.IdentityFieldIds.Count() > 0)
                {                    
                    UInt32 tmp = identityRule.IdentityFieldIds.First();
                    // The identity comes from localConflictingItem, the existing row that caused
                    // the clash. The remote data is therefore written over that row rather than
                    // inserted under its own key.
                    identity = localConflictingItem[tmp].Value;
                }
            }
            // If the schema has no usable identity rule, identity is still null here and is passed
            // to UpdateAndResult as it is.
            Object result = _dataProvider.UpdateAndResult(identity, itemTransfer.ItemData);
            if (result == null)
            {
                updatedKeyAndVersion = null;
                Exception exp = new Exception(String.Format("Unable to update store with transfered key:{0}", itemTransfer.Id.ToString()));
                recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(exp));
                OnlineLog.Error("DataProviderServiceSyncProvider.MergeConstraintConflict - Failed to merge conflict.", exp);
            }
            else
                updatedKeyAndVersion = result.CreateItemFieldDictionary();
            OnlineLog.Info("DataProviderServiceSyncProvider.MergeConstraintConflict - End.");
        }

        public void ModifyAndInsertRemoteItem(object itemData,
            IEnumerable<SyncId> changeUnitsToCreate,
            RecoverableErrorReportingContext recoverableErrorReportingContext,
            out ItemFieldDictionary updatedKeyAndVersion)
        {
            // Called only for resolution actions other than Merge. Both event handlers choose
            // Merge, so this method and the next two just record a recoverable error and return no
            // version.
            recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(new Exception("Only handling merges")));
            updatedKeyAndVersion = null;
        }

        public void ModifyAndUpdateRemoteItem(object itemData,
            IEnumerable<SyncId> changeUnitsToUpdate,
            ItemFieldDictionary keyAndExpectedVersion,
            RecoverableErrorReportingContext recoverableErrorReportingContext,
            out ItemFieldDictionary updatedKeyAndVersion)
        {
            recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(new Exception("Only handling merges")));
            updatedKeyAndVersion = null;
        }

        public void ModifyLocalItem(ItemFieldDictionary keyAndExpectedVersion,
            RecoverableErrorReportingContext recoverableErrorReportingContext,
            out ItemFieldDictionary updatedKeyAndVersion)
        {
            recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(new Exception("Only handling merges")));
            updatedKeyAndVersion = null;
        }

        //
        // Other Private helper methods and properties
        //

        private void InitializeMetadataStore()
        {
            // Reading ReplicaId first makes sure the replica id file exists, created with a new
            // GUID if needed, before the metadata store is created or opened.
            SyncId id = ReplicaId;
            if (!File.Exists(_replicaMetadataFile))
            {
                _metadataStore = SqlMetadataStore.CreateStore(_replicaMetadataFile);
            }
            else
            {
                _metadataStore = SqlMetadataStore.OpenStore(_replicaMetadataFile);
            }
        }

        private void CloseMetadataStore()
        {
            // The null check makes a second call do nothing. Clearing the field means a later
            // GetMetadataStore opens a fresh store.
            if (_metadataStore != null)
            {
                _metadataStore.Dispose();
            }

            _metadataStore = null;
        }

        // Public method to clean private metadata, as described in the Synchronization documentation section "File and Folder Move/Rename Support"
        // http://msdn.microsoft.com/en-us/library/bb902833(v=sync.10).aspx
        public void CleanupDeletedItems(TimeSpan timespan)
        {
            // Opens its own store and closes it at the end. Because it shares _metadataStore,
            // calling it while a session holds the store replaces that field and then clears it.
            InitializeMetadataStore();
            // SimpleSyncServices is built with the same id formats, replica id and provider
            // version as a session, then removes metadata for deleted items older than timespan.
            SimpleSyncServices cleanupService = new SimpleSyncServices(_idFormats, _metadataStore, ReplicaId, CultureInfo.CurrentCulture, PROVIDER_VERSION);
            cleanupService.CleanupDeletedItems(timespan);
            CloseMetadataStore();
        }

        // this process is very loosely coupled, results between different folders are not meant to transfer.
        // every directory should have a unique ID.
        static private SyncId GetReplicaIdFromFile(string replicaIdFile)
        {
            SyncId replicaId;
            // A missing file yields a new random GUID id that is written at once, so later runs
            // read the same id back.
            if (File.Exists(replicaIdFile))
            {
                replicaId = ReadReplicaIdFromFile(replicaIdFile);
            }
            else
            {
                replicaId = new SyncId(Guid.NewGuid());
                WriteReplicaIdToFile(replicaIdFile, replicaId);
            }
            return replicaId;
        }

        private static void WriteReplicaIdToFile(string file, SyncId replicaId)
        {
            // FileMode.Create overwrites any existing file. The raw id bytes are written with no
            // header (16 bytes for a GUID id), which ReadReplicaIdFromFile recognizes by the file
            // length.
            FileStream output = new FileStream(file, FileMode.Create);

            try
            {
                byte[] rawId = replicaId.RawId;
                output.Write(rawId, 0, rawId.Length);
            }
            finally
            {
                output.Close();
            }
        }

        private static SyncId ReadReplicaIdFromFile(string file)
        {
            FileStream input = new FileStream(file, FileMode.Open);
            SyncId replicaId;

            try
            {
                // A 16-byte file is read as raw id bytes, the format WriteReplicaIdToFile
                // produces. The false argument marks the id as fixed-length, matching the replica
                // id format.
                if (input.Length == 16)
                {
                    replicaId = new SyncId(new BinaryReader(input).ReadBytes(16), false);
                }
                else
                {
                    // Files written by earlier versions hold a serialized replica id.
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter deserializer = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    // The binder limits type resolution to SyncId's assembly.
                    deserializer.Binder = new ReplicaIdSerializationBinder();
                    replicaId = (SyncId)deserializer.Deserialize(input);
                }
            }
            catch (System.Runtime.Serialization.SerializationException e)
            {
                Console.WriteLine("Failed to deserialize replica id from file. Reason: " + e.Message);
                // The bare throw rethrows the original exception with its stack after the reason
                // has been written to the console.
                throw;
            }
            finally
            {
                input.Close();
            }
            return replicaId;
        }

        private sealed class ReplicaIdSerializationBinder : System.Runtime.Serialization.SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // The assembly name in the stream is ignored: typeName is resolved only inside
                // SyncId's assembly. Any name not found there stops deserialization with a
                // SerializationException.
                Type type = typeof(SyncId).Assembly.GetType(typeName);
                if (type == null)
                {
                    throw new System.Runtime.Serialization.SerializationException("Unexpected type in replica id file: " + typeName);
                }
                return type;
            }
        }
    }
}
