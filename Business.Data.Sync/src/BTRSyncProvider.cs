using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Synchronization;
using Microsoft.Synchronization.SimpleProviders;
using Microsoft.Synchronization.MetadataStorage;
using System.IO;
using System.Runtime;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Globalization;
namespace Business.Data.Sync
{
    public class BTRSyncProvider : AnchorEnumerationSimpleSyncProvider, ISimpleSyncProviderConcurrencyConflictResolver, ISimpleSyncProviderConstraintConflictResolver
    {
        private const Int16 PROVIDER_VERSION = 1;
        private Business.Data.BTR.BTRBaseModel _dataStore = null;
        private Microsoft.Synchronization.MetadataStorage.SqlMetadataStore _metadataStore = null;
        private String _strPath = null;
        private String _replicaMetadataFile;
        private String _replicaIdFile = null;
        private SyncId _replicaId = null;
        private SyncIdFormatGroup _idFormats = null;
        private Type _outputDataModel = null;
        private ItemMetadataSchema _schema = null;

        public BTRSyncProvider(Business.Data.BTR.BTRBaseModel model, Type dataModel)
        {
            _outputDataModel = dataModel;
            _dataStore = model;
            _strPath = model.ConnectionPath;
            // The metadata file and the replica id file sit next to the data file and share its
            // path as a prefix. For example, "C:\data\cust.btr" gives "C:\data\cust.btr.Metadata"
            // and "C:\data\cust.btr.Replicaid".
            _replicaMetadataFile = _strPath + ".Metadata";
            _replicaIdFile = _strPath + ".Replicaid";

            _idFormats = new SyncIdFormatGroup();
            // Item and replica ids have a fixed length: 24 bytes for item ids and 16 for replica
            // ids. A 16-byte replica id matches the Guid created in GetReplicaIdFromFile, and item
            // ids built elsewhere must be exactly 24 bytes.
            _idFormats.ItemIdFormat.IsVariableLength = false;
            _idFormats.ItemIdFormat.Length = 24;
            _idFormats.ReplicaIdFormat.IsVariableLength = false;
            _idFormats.ReplicaIdFormat.Length = 16;
        }

        public SyncId ReplicaId
        {
            get
            {
                // The id is loaded lazily and cached, so the file is read or created at most once
                // for each provider instance.
                if (_replicaId == null)
                     _replicaId = GetReplicaIdFromFile(_replicaIdFile);
                return _replicaId;
            }
        }

        public override SyncIdFormatGroup IdFormats
        {
            get { return _idFormats; }
        }

        public override void BeginSession()
        {
        }

        public override MetadataStore GetMetadataStore(out SyncId replicaId, out CultureInfo culture)
        {
            InitializeMetadataStore();
            replicaId = ReplicaId;
            culture = CultureInfo.CurrentCulture;
            return _metadataStore;
        }

        public override Int16 ProviderVersion
        {
            get { return BTRSyncProvider.PROVIDER_VERSION; }
        }

        public override ItemMetadataSchema MetadataSchema
        {
            get
            {
                if (_schema == null)
                {
                    _schema = Extensions.GetMetadataSchema(_outputDataModel);
                }
                return _schema;
            }
        }

        public override void EnumerateChanges(byte[] anchor, AnchorEnumerationContext context)
        {
        }

        public override byte[] GetEnumerationAnchor()
        {
            return null;
        }
        // @keyAndExpectedVersion the key for the item to be loaded. This will be used on the Load function of the data store
        // @changeUnitsToLoad collection of the change units whose data is to be loaded
        // @recoverableErrorReportingContext Context that can be used to log any errors that occur during the loading. 
        // @return Returns the data that must be returned and committed at the source
        public override object LoadChangeData(ItemFieldDictionary keyAndExpectedVersion, IEnumerable<SyncId> changeUnitsToLoad, RecoverableErrorReportingContext recoverableErrorReportingContext)
        {
            IDictionary<UInt32, ItemField> KeyMap = keyAndExpectedVersion;
            Object key = null;
            // Only the first field of the first identity rule is used as the record key. With no
            // rule, or a rule with no fields, the key stays null and is passed to GetBTRVRow as
            // null.
            var firstIdentityRule = MetadataSchema.IdentityRules.ToArray();
            
            if (firstIdentityRule.Count() > 0) {
                IdentityRule rule = firstIdentityRule.First();
                if ((rule.IdentityFieldIds != null) && (rule.IdentityFieldIds.Count() > 0)){
                    UInt32 tmpKeyName = rule.IdentityFieldIds.First();
                    // The indexer throws KeyNotFoundException if the dictionary has no entry for
                    // the identity field id.
                    key = KeyMap[tmpKeyName].Value;
                }
            }

            object item = _dataStore.GetBTRVRow(key);
            // Returning null means there is no data for this item when the record is not in the
            // store.
            if (item == null)
                return null;
            return new ItemTransfer(item.GetSyncId(), item);
        }

        // @itemData metadata about the item that needs to be added. This is the result of the target side creating metadata for the source item
        // @changeUnitsToCreate the changeunits which this item has. This is the list of cell objects that comprise the item(if any)
        // @recoverableErrorReportingContext Context that can be used to log any errors that occur during the loading. 
        //Recoverable errors are used on the target side so should be recorded in this area
        public override void InsertItem(object itemData, IEnumerable<SyncId> changeUnitsToCreate, RecoverableErrorReportingContext recoverableErrorReportingContext, out ItemFieldDictionary keyAndUpdatedVersion, out Boolean commitKnowledgeAfterThisItem)
        {
            var ItemData = (ItemTransfer)itemData;
            object item = ItemData.ItemData;
            SyncId itemSyncId = ItemData.Id as SyncId;
            // The lookup is done by the transferred sync id, not by key fields, to find an item
            // that already exists before inserting.
            object existingItem = BTRVExtensions.Contains(_dataStore, ItemData.Id, _outputDataModel);
            if (existingItem == null)
            {
                keyAndUpdatedVersion = null;
                Boolean insertResult = _dataStore.InsertBTRVRow(ref item);
                // When the insert fails, keyAndUpdatedVersion stays null and a recoverable error is recorded.
                if (insertResult == true)
                    keyAndUpdatedVersion = _dataStore.CreateItemFieldDictionary(item);
                else
                    recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(new Exception("Item insert failed")));
            }
            else
            {
                // An existing item is reported as a constraint conflict. This sends it to
                // MergeConstraintConflict instead of inserting a duplicate.
                recoverableErrorReportingContext.RecordConstraintError(_dataStore.CreateItemFieldDictionary(item));
                keyAndUpdatedVersion = null;
            }
            // Knowledge is never committed after a single item, so progress is committed only at
            // the points the framework chooses.
            commitKnowledgeAfterThisItem = false;

        }

        // @itemData metadata about the item that needs to be added. This is the result of the target side creating metadata for the source item
        // @changeUnitsToUpdate the changeunits which this item has. This is the list of cell objects that comprise the item(if any)
        // @keyAndExpectedVersion the key for the item to be updated. This will be used on the Update function of the data store
        // @recoverableErrorReportingContext Context that can be used to log any errors that occur during the loading. 
        //Recoverable errors are used on the target side so should be recorded in this area

        public override void UpdateItem(object itemData, IEnumerable<SyncId> changeUnitsToUpdate, ItemFieldDictionary keyAndExpectedVersion, RecoverableErrorReportingContext recoverableErrorReportingContext, out ItemFieldDictionary keyAndUpdatedVersion, out Boolean commitKnowledgeAfterThisItem)
        {
            Object item = ((ItemTransfer)itemData).ItemData;
            IDictionary<UInt32, ItemField> KeyMap = keyAndExpectedVersion;
            Object key = null;
            var firstIdentityRule = MetadataSchema.IdentityRules.ToArray();
            if (firstIdentityRule.Count() > 0)
            {
                IdentityRule rule = firstIdentityRule.First();
                if ((rule.IdentityFieldIds != null) && (rule.IdentityFieldIds.Count() > 0))
                {
                    UInt32 tmpKeyName = rule.IdentityFieldIds.First();
                    key = KeyMap[tmpKeyName].Value;
                    // The row must exist before the update. A missing key or a missing row falls
                    // through to the recoverable error below.
                    if (_dataStore.GetBTRVRow(key, _outputDataModel) != null)
                    {
                        if (_dataStore.UpdateBTRVRow(item, key))
                            keyAndUpdatedVersion = keyAndExpectedVersion;
                        else
                            keyAndUpdatedVersion = null;
                        commitKnowledgeAfterThisItem = false;
                        return;
                    }
                }
            }
            // A recoverable error here marks only this change as failed, so the rest of the batch
            // can continue.
            recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(new Exception("Item not found in the store")));
            keyAndUpdatedVersion = null;
            commitKnowledgeAfterThisItem = false;
        }

        // @keyAndExpectedVersion the key for the item to be updated. This will be used on the Update function of the data store
        // @recoverableErrorReportingContext Context that can be used to log any errors that occur during the loading. 
        //Recoverable errors are used on the target side so should be recorded in this area
        public override void DeleteItem(ItemFieldDictionary keyAndExpectedVersion, RecoverableErrorReportingContext recoverableErrorReportingContext, out Boolean commitKnowledgeAfterThisItem)
        {
            commitKnowledgeAfterThisItem = false;
        }

        /// <summary>
        /// Close the metadata store.
        /// </summary>
        public override void EndSession()
        {
            // Disposing the store at the end of each session means the next GetMetadataStore opens
            // it again.
            CloseMetadataStore();           
        }

        /// <summary>
        /// Handle update/delete conflicts
        /// </summary>
        public void ResolveLocalDeleteRemoteUpdateConflict(object itemData, IEnumerable<SyncId> changeUnitsToUpdate, RecoverableErrorReportingContext recoverableErrorReportingContext, out Boolean itemWasDeletedAsResultOfResolution, out ItemFieldDictionary updatedVersion) 
        {
            recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(new Exception("Only handling update-update conflicts")));
            itemWasDeletedAsResultOfResolution = false;
            updatedVersion = null;
        }

        public void ResolveLocalUpdateRemoteDeleteConflict(ItemFieldDictionary keyAndExpectedVersion, RecoverableErrorReportingContext recoverableErrorReportingContext, out Boolean itemWasDeletedAsResultOfResolution) 
        {
            recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(new Exception("Only handling update-update conflicts")));
            itemWasDeletedAsResultOfResolution = false;
        }

        public void ResolveUpdateUpdateConflict(object itemData, IEnumerable<SyncId> changeUnitsToMerge, IEnumerable<SyncId> changeUnitsToUpdate, ItemFieldDictionary keyAndExpectedVersion, RecoverableErrorReportingContext recoverableErrorReportingContext, out ItemFieldDictionary updatedVersion) 
        {
            var ItemData = (ItemTransfer)itemData;
            // The remote data overwrites the local row, keyed by the sync id, not by the key
            // fields. When the update fails, updatedVersion is null and no error is recorded.
            if (!_dataStore.UpdateBTRVRow(ItemData.ItemData, ItemData.Id))
            {
                updatedVersion = null;
                return;
            }
            updatedVersion = keyAndExpectedVersion;
        }

        public void MergeConstraintConflict(object itemData, ConflictVersionInformation conflictVersionInformation, IEnumerable<SyncId> changeUnitsToMerge, ItemFieldDictionary localConflictingItem, ItemFieldDictionary keyAndExpectedVersion, RecoverableErrorReportingContext recoverableErrorReportingContext, out ItemFieldDictionary updatedKeyAndVersion) 
        {
            var ItemData = (ItemTransfer)itemData;

            var firstIdentityRule = MetadataSchema.IdentityRules.ToArray();
            Object key = null;
            if (firstIdentityRule.Count() > 0)
            {
                IdentityRule rule = firstIdentityRule.First();
                if ((rule.IdentityFieldIds != null) && (rule.IdentityFieldIds.Count() > 0))
                {
                    UInt32 tmpKeyName = rule.IdentityFieldIds.First();
                    // The key comes from the local conflicting item, so the remote data is written
                    // over the existing local row. As in LoadChangeData, only the first identity
                    // field is used.
                    key = localConflictingItem[tmpKeyName].Value;
                }
            }

            if (!_dataStore.UpdateBTRVRow(ItemData.ItemData, key))
            {
                updatedKeyAndVersion = null;
                recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(new Exception("Item Update failed. Item probably not found in the store")));
                return;
            }
            // The local item's key and version are returned, so the merged row keeps its local
            // identity.
            updatedKeyAndVersion = localConflictingItem;
        
        }

        public void ModifyAndInsertRemoteItem(object itemData, IEnumerable<SyncId> changeUnitsToCreate, RecoverableErrorReportingContext recoverableErrorReportingContext, out ItemFieldDictionary updatedKeyAndVersion)
        {
            // Constraint conflicts are only merged; every other resolution action records an
            // error.
            recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(new Exception("Only handling merges")));
            updatedKeyAndVersion = null;
        }

        public void ModifyAndUpdateRemoteItem(object itemData, IEnumerable<SyncId> changeUnitsToUpdate, ItemFieldDictionary keyAndExpectedVersion, RecoverableErrorReportingContext recoverableErrorReportingContext, out ItemFieldDictionary updatedKeyAndVersion) 
        {
            recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(new Exception("Only handling merges")));
            updatedKeyAndVersion = null;
        }

        public void ModifyLocalItem(ItemFieldDictionary keyAndExpectedVersion, RecoverableErrorReportingContext recoverableErrorReportingContext, out ItemFieldDictionary updatedKeyAndVersion) 
        {
            // This throws to the framework if ModifyLocalItem is chosen as the resolution action.
            throw new NotSupportedException();
        }

        private void InitializeMetadataStore()
        {
            // The cached replica id is filled here too, so the id file exists before the metadata
            // store is opened or created.
            if (_replicaId == null)
                _replicaId = GetReplicaIdFromFile(_replicaIdFile);
            // The store is created on the first run and reopened on later runs. A metadata file
            // that exists but cannot be opened raises an error from OpenStore instead of being
            // replaced.
            if (!File.Exists(_replicaMetadataFile))
                _metadataStore = SqlMetadataStore.CreateStore(_replicaMetadataFile);
            else
                _metadataStore = SqlMetadataStore.OpenStore(_replicaMetadataFile);
        }

        private void CloseMetadataStore()
        {
            if (_metadataStore != null)
                _metadataStore.Dispose();
            _metadataStore = null;
        }

        public void CleanupDeletedItems(TimeSpan timespan)
        {
            // The store is opened here because this may run outside a sync session, and it is
            // closed again at the end of the method.
            InitializeMetadataStore();
            SimpleSyncServices simpleSyncServices = new SimpleSyncServices(_idFormats, _metadataStore, ReplicaId, CultureInfo.CurrentCulture, BTRSyncProvider.PROVIDER_VERSION); 
            simpleSyncServices.CleanupDeletedItems(timespan);
            CloseMetadataStore();
        }

        private static SyncId GetReplicaIdFromFile(string replicaIdFile)
        {
            SyncId replicaId;
            //read metadata store to check whether the first time replica id is already generated, if not generate new replica
            if (File.Exists(replicaIdFile))  //metadata store has been created, meaning have replica id stored
            {
                replicaId = ReadReplicaIdFromFile(replicaIdFile);   //read replica id already stored in metadata store when first create this file
            }
            else        //first time generate metadata store, need to generate replica id
            {
                // A new replica id is created only when the id file is missing. Deleting that file
                // gives this data file a new identity that earlier metadata and remote knowledge
                // do not know about.
                replicaId = new SyncId(Guid.NewGuid());
                WriteReplicaIdToFile(replicaIdFile, replicaId);
            }
            return replicaId;
        }

        /// <summary>
        /// write replica id to metadata store when we first initialize the metadata store
        /// </summary>
        private static void WriteReplicaIdToFile(string file, SyncId replicaId)
        {
            // FileMode.Create overwrites an existing file. The stream is closed in finally even
            // when serialization fails.
            var fs = new FileStream(file, FileMode.Create);
            var bf = new BinaryFormatter();
            try
            {
                bf.Serialize(fs, replicaId);
            }
            catch (SerializationException exp)
            {
                Console.WriteLine("Failed to serialize replica id to file. Reason: " + exp.Message);
                // The exception is rethrown after logging, so a replica id that could not be
                // written never reaches the caller.
                throw;
            }
            finally
            {
                fs.Close();
            }
        }


        /// <summary>
        /// read replica id when we open existing metadata store
        /// </summary>
        private static SyncId ReadReplicaIdFromFile(string file)
        {
            var fs = new FileStream(file, FileMode.Open);
            SyncId replicaId;
            var bf = new BinaryFormatter();
            // The binder is attached before Deserialize, so the type checks run on every type the
            // stream names, including the inner Guid.
            bf.Binder = new ReplicaIdBinder();
            try
            {
                replicaId = (SyncId)bf.Deserialize(fs);
            }
            catch (SerializationException exp)
            {
                Console.WriteLine("Failed to deserialize replica id from file. Reason: " + exp.Message);
                // The exception is rethrown, so a file that is corrupt or has an unexpected type
                // makes ReplicaId fail instead of creating a new id.
                throw;
            }
            finally
            {
                fs.Close();
            }
            return replicaId;
        }

        /// <summary>
        /// Only allows the types a stored replica id consists of to be deserialized.
        /// </summary>
        private sealed class ReplicaIdBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                // Only the assembly that defines SyncId and System.Guid may be bound; any other
                // type named in the file stops deserialization with a SerializationException
                // instead of creating an instance of it.
                if (type == null || (type.Assembly != typeof(SyncId).Assembly && type != typeof(Guid)))
                    throw new SerializationException("Unexpected type in replica id file: " + typeName);
                return type;
            }
        }
    }
}
