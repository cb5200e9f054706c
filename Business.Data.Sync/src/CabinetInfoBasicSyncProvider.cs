/*
 * Exposes the cabinet info read from a CABINET INI file as a source for a full-enumeration simple
 * sync. Every session reports all items through CabinetInfoExtension, and the framework compares
 * them against a SQL metadata store kept in a Sync subfolder. Changes coming from the other
 * replica are never applied: insert, update, delete and each resolver callback record a
 * recoverable error for the change and commit no knowledge. GetMetadataStore opens the store and
 * EndSession disposes it, so those two calls bracket a session. The replica id is created once,
 * stored in a file with binary serialization and read back afterwards.
 */
using Business.Data.Extension;
using Business.Data.Extensions;
using Business.Data.Helpers;
using Microsoft.Synchronization;
using Microsoft.Synchronization.MetadataStorage;
using Microsoft.Synchronization.SimpleProviders;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BusinessData.MasterTable;
using Business.Data.BTRSupport;
using Business.Data.MasterTable;
using Business.Data.Sync.Helpers;
using Online.Framework;

namespace Business.Data.Sync
{
    /// <summary>
    /// Besides the base provider it implements the concurrency and constraint resolvers and the id
    /// generator; the constructor also subscribes the ItemConflicting and ItemConstraint handlers
    /// that pick the resolution action.
    /// </summary>
    public class CabinetInfoBasicSyncProvider : FullEnumerationSimpleSyncProvider, ISimpleSyncProviderConcurrencyConflictResolver, ISimpleSyncProviderConstraintConflictResolver, ISimpleSyncProviderIdGenerator
    {
        /// <summary>
        /// Reported through ProviderVersion and also passed to SimpleSyncServices in
        /// CleanupDeletedItems.
        /// </summary>
        private const short PROVIDER_VERSION = 1; // update when there is a breaking change to the provider
        private ProviderInfo _dataStore;
        private SqlMetadataStore _metadataStore;
        /// <summary>
        /// Both paths are built in the constructor from the INI file name plus the model type name,
        /// so each data model over the same cabinet keeps its own metadata and replica id.
        /// </summary>
        private string _replicaMetadataFile;
        private string _replicaIdFile;
        /// <summary>
        /// Null until ReplicaId is first read, which then loads or creates it from _replicaIdFile.
        /// </summary>
        private SyncId _replicaId;
        private SyncIdFormatGroup _idFormats;       
        private Type _outputDataModel;

        /// <summary>
        /// Built from _outputDataModel on the first MetadataSchema access and reused afterwards.
        /// </summary>
        private ItemMetadataSchema _schema;

        /// <summary>
        /// strPath is the folder that holds the cabinet INI and gets the Sync subfolder; docIndex
        /// picks the file, so 3 gives CABINET3.INI.
        /// </summary>
        public CabinetInfoBasicSyncProvider(string strPath, int docIndex, Type dataModel)
        {
            string strFileName = string.Format("CABINET{0}.INI", docIndex);
            _dataStore = new ProviderInfo(Path.Combine(strPath, strFileName), docIndex);
            _dataStore.Update();
            _outputDataModel = dataModel;
            var strSyncPath = strPath + "\\Sync\\";
            if (!Directory.Exists(strSyncPath))
                Directory.CreateDirectory(strSyncPath);
            // Type.ToString gives the full type name, so docIndex 3 and a model Ns.Item give
            // strPath\Sync\CABINET3.ININs.Item.Metadata.
            _replicaMetadataFile = strSyncPath + strFileName + dataModel.ToString() + ".Metadata";
            _replicaIdFile = strSyncPath + strFileName + dataModel.ToString() + ".Replicaid";

            // Setup the id format of the id passed around by simple sync
            _idFormats = new SyncIdFormatGroup
            {
                ItemIdFormat = { IsVariableLength = false, Length = 24 },                   // id is a guid with dash, ex: 0E346DCF-F925-428c-98E1-E72BFE74285E => without dash in ItemId
                ReplicaIdFormat = { IsVariableLength = false, Length = 16 }                 // ReplicaId is binary guid
            };

            // Subscribed once per instance; with the handlers below, remote wins on concurrency
            // conflicts and the local item is merged on constraint conflicts.
            this.ItemConstraint += this.BTRVBasicSyncProvider_ItemConstraint;
            this.ItemConflicting += this.BTRVBasicSyncProvider_ItemConflicting;
        }

        public SyncId GenerateNewItemId(ItemFieldDictionary keyAndVersion)
        {
            // The framework calls this only when it must mint an id for an item that is being
            // created here; a fresh random Guid is placed in a zero-padded buffer so it fits the
            // fixed 24-byte item id format.
            var id = new byte[24];
            // The 16 Guid bytes fill positions 0 to 15 and the remaining 8 stay zero.
            Guid.NewGuid().ToByteArray().CopyTo(id, 0);
            // false marks the id as fixed length, matching ItemIdFormat.IsVariableLength.
            return new SyncId(id, false);
        }

        // When on initialisation the item is always exists we take the remote version
        private void BTRVBasicSyncProvider_ItemConflicting(object sender, SimpleSyncItemConflictingEventArgs e)
        {
            e.SetResolutionAction(ConflictResolutionAction.ResolveWithRemoteItem);
        }

        // Ignore the remote version if local version exists at the initialisation
        private void BTRVBasicSyncProvider_ItemConstraint(object sender, SimpleSyncItemConstraintEventArgs e)
        {
            e.SetResolutionAction(ConstraintConflictResolutionAction.MergeWithLocalItem);
        }

        // The replica id of this Sync provider
        public SyncId ReplicaId
        {
            // Lazy so the id file is touched only when a session or cleanup needs it.
            get
            {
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
            // DO NOTHING. We don't do anything in the BeginSession because our
            // change enumerator doesn't support snapshot isolation
        }

        /// <summary>
        /// The store is opened or created on every call and stays open until EndSession disposes
        /// it.
        /// </summary>
        public override MetadataStore GetMetadataStore(out SyncId replicaId, out CultureInfo culture)
        {
            // Resolves the replica id first, so the id file exists before the store is opened.
            InitializeMetadataStore();

            replicaId = ReplicaId;
            // The current culture is handed to the framework with the store.
            culture = CultureInfo.CurrentCulture;
            return _metadataStore;
        }

        public override short ProviderVersion
        {
            get { return PROVIDER_VERSION; }
        }

        // The metadata schema of the provider
        public override ItemMetadataSchema MetadataSchema
        {
            get
            {
                // The schema's identity rules are what DeleteItem, UpdateItem, LoadChangeData and
                // MergeConstraintConflict read the item key from.
                if (_schema == null)
                {
                    //Get the provider schema from json or generate it from custmer model
                    _schema = _outputDataModel.GetMetadataSchema();
                }
                return this._schema;
            }
        }

        // The enumeration method of FullEnumerationSimpleSyncProvider
        public override void EnumerateItems(FullEnumerationContext context)
        {
            // Every item is reported on each session; because this is full enumeration, the
            // framework treats an item missing from the report as deleted locally.
            var lstValues = CabinetInfoExtension.CreateItemFieldsDictionary(_dataStore, _outputDataModel);
            context.ReportItems(lstValues);
        }

        /// <summary>
        /// Nothing is removed from the cabinet store. The key comes from the first field of the
        /// first identity rule and only goes into the recorded error. If the schema has no identity
        /// rule or the rule has no fields, no error is recorded and the method just returns.
        /// </summary>
        public override void DeleteItem(ItemFieldDictionary keyAndExpectedVersion, RecoverableErrorReportingContext recoverableErrorReportingContext, out bool commitKnowledgeAfterThisItem)
        {
            // Retrieve the id to delete from key and expected version dictionary
            var dicKeyAndExpectedVersion = (IDictionary<uint, ItemField>)keyAndExpectedVersion;
            IdentityRule[] idRules = MetadataSchema.IdentityRules.ToArray();
            if (idRules.Count() > 0)
            {
                var idRule = idRules.First();
                if (idRule.IdentityFieldIds != null && idRule.IdentityFieldIds.Count() > 0)
                {
                    var key = idRule.IdentityFieldIds.First();
                    var Id = dicKeyAndExpectedVersion[key].Value;//id of object
                    var ex = new NotImplementedException(string.Format("Impossible to delete store for key:{0}.", Id.ToString())); //We can't do anything here because we can't delete doc
                    recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(ex));
                    OnlineLog.Error("CabinetInfoBasicSyncProvider.DeleteItem", ex);
                }
            }
            // false keeps the framework from committing knowledge after this item.
            commitKnowledgeAfterThisItem = false;
        }

        /// <summary>
        /// Never writes to the store; the key lookup matches DeleteItem and is used only in the
        /// error message.
        /// </summary>
        public override void UpdateItem(object itemData, IEnumerable<SyncId> changeUnitsToUpdate, ItemFieldDictionary keyAndExpectedVersion, RecoverableErrorReportingContext recoverableErrorReportingContext, out ItemFieldDictionary keyAndUpdatedVersion, out bool commitKnowledgeAfterThisItem)
        {
            var itemdata = ((ItemTransfer)itemData).ItemData;
            // Retrieve the id to update from key and expected version dictionary
            var dicKeyAndExpectedVersion = (IDictionary<uint, ItemField>)keyAndExpectedVersion;
            IdentityRule[] idRules = MetadataSchema.IdentityRules.ToArray();
            if (idRules.Count() > 0)
            {
                var idRule = idRules.First();
                if (idRule.IdentityFieldIds != null && idRule.IdentityFieldIds.Count() > 0)
                {
                    var key = idRule.IdentityFieldIds.First();
                    var Id = dicKeyAndExpectedVersion[key].Value;//id of object
                    var ex = new NotImplementedException(string.Format("Impossible to update store for key:{0}.", Id.ToString())); //We can't do anything here because we can't liste doc
                    recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(ex));
                    OnlineLog.Error("CabinetInfoBasicSyncProvider.DeleteItem", ex);
                    keyAndUpdatedVersion = null;
                    commitKnowledgeAfterThisItem = false;
                    return;
                }
            }
            // Reached only when the schema has no identity rule or its first rule has no fields; a
            // generic error is recorded instead.
            recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(new Exception("Item not found in the store")));
            keyAndUpdatedVersion = null;
            commitKnowledgeAfterThisItem = false;
        }

        /// <summary>
        /// The ItemTransfer id goes into the error message; no item is created and no version is
        /// returned.
        /// </summary>
        public override void InsertItem(object itemData, IEnumerable<SyncId> changeUnitsToCreate, RecoverableErrorReportingContext recoverableErrorReportingContext, out ItemFieldDictionary keyAndUpdatedVersion, out bool commitKnowledgeAfterThisItem)
        {
            var item = ((ItemTransfer)itemData);
            var itemdata = item.ItemData;
            var key = item.Id;
            var ex = new NotImplementedException(string.Format("Impossible to Insert item in store for key:{0}.", key.ToString()));
            recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(ex));
            OnlineLog.Error("CabinetInfoBasicSyncProvider.DeleteItem", ex);
            keyAndUpdatedVersion = null;
            commitKnowledgeAfterThisItem = false;
        }

        /// <summary>
        /// Called by the framework to fetch the data of a local change being sent. It reads the row
        /// by the first identity field and wraps it with its sync id in an ItemTransfer; if no row
        /// is found, it records a recoverable error and returns null.
        /// </summary>
        public override object LoadChangeData(ItemFieldDictionary keyAndExpectedVersion, IEnumerable<SyncId> changeUnitsToLoad, RecoverableErrorReportingContext recoverableErrorReportingContext)
        {
            // Retrieve the id to load from key and expected version dictionary
            var dicKeyAndExpectedVersion = (IDictionary<uint, ItemField>)keyAndExpectedVersion;

            // Stays null when the schema has no usable identity field, and is then passed as is to
            // CabinetInfoExtension.Get.
            Object key = null;
            IdentityRule[] idRules = MetadataSchema.IdentityRules.ToArray();
            if (idRules.Count() > 0)
            {
                var idRule = idRules.First();
                if (idRule.IdentityFieldIds != null && idRule.IdentityFieldIds.Count() > 0)
                {
                    var Idkey = idRule.IdentityFieldIds.First();
                    key = dicKeyAndExpectedVersion[Idkey].Value;//id of object
                }
            }
            // The sync id comes from CabinetInfoExtension.GetSyncId on this row, not from the key
            // dictionary.
            var row = CabinetInfoExtension.Get(_dataStore, key, _outputDataModel);//Lecture des données en locale
            if (row == null)
            {
                var strMsg = String.Format("Unable to get row with key:{0} from store (Metadata file/sync File corrupted)", key.ToString());
                var exc = new Exception(strMsg);
                recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(exc));
                OnlineLog.Error(this.ToString(), strMsg);
                return null;
            }
            // Construct an ItemTransfer object of it
            return new ItemTransfer(CabinetInfoExtension.GetSyncId(_dataStore, row), row);
        }

        /// <summary>
        /// Pairs with GetMetadataStore; after this _metadataStore is null until the next session
        /// opens it.
        /// </summary>
        public override void EndSession()
        {
            // Close the metadata store after the Sync session
            CloseMetadataStore();
        }

        /// <summary>
        /// This and each resolver method below down to ModifyLocalItem record the same
        /// NotImplementedException for the change and return a null version and, where asked, no
        /// deletion, so the local cabinet data stays as it was.
        /// </summary>
        public void ResolveLocalDeleteRemoteUpdateConflict(object itemData, IEnumerable<SyncId> changeUnitsToUpdate, RecoverableErrorReportingContext recoverableErrorReportingContext, out bool itemWasDeletedAsResultOfResolution, out ItemFieldDictionary updatedVersion)
        {
            var itemdata = ((ItemTransfer)itemData).ItemData;
            var itemId = ((ItemTransfer)itemData).Id;
            recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(new NotImplementedException("Modification of cabinet info provider not allowed from remote.")));
            itemWasDeletedAsResultOfResolution = false;
            updatedVersion = null;
        }

        public void ResolveLocalUpdateRemoteDeleteConflict(ItemFieldDictionary keyAndExpectedVersion, RecoverableErrorReportingContext recoverableErrorReportingContext, out Boolean itemWasDeletedAsResultOfResolution)
        {
            recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(new NotImplementedException("Modification of cabinet info provider not allowed from remote.")));
            itemWasDeletedAsResultOfResolution = false;
        }

        public void ResolveUpdateUpdateConflict(object itemData, IEnumerable<SyncId> changeUnitsToMerge, IEnumerable<SyncId> changeUnitsToUpdate, ItemFieldDictionary keyAndExpectedVersion, RecoverableErrorReportingContext recoverableErrorReportingContext, out ItemFieldDictionary updatedVersion)
        {
            recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(new NotImplementedException("Modification of cabinet info provider not allowed from remote.")));
            updatedVersion = null;
        }

        /// <summary>
        /// The conflicting key is looked up from the local item but the result is the same refusal
        /// as the other resolvers.
        /// </summary>
        public void MergeConstraintConflict(object itemData, ConflictVersionInformation conflictVersionInformation, IEnumerable<SyncId> changeUnitsToMerge, ItemFieldDictionary localConflictingItem, ItemFieldDictionary keyAndExpectedVersion, RecoverableErrorReportingContext recoverableErrorReportingContext, out ItemFieldDictionary updatedKeyAndVersion)
        {
            var item = (ItemTransfer)itemData;
            object key = null;
            IdentityRule[] idRules = MetadataSchema.IdentityRules.ToArray();
            if (idRules.Count() > 0)
            {
                var idRule = idRules.First();
                if (idRule.IdentityFieldIds != null && idRule.IdentityFieldIds.Count() > 0)
                {
                    var Idkey = idRule.IdentityFieldIds.First();
                    key = localConflictingItem[Idkey].Value;//id of object
                }
            }

            recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(new NotImplementedException("Modification of cabinet info provider not allowed from remote.")));
            updatedKeyAndVersion = null;
        }

        public void ModifyAndInsertRemoteItem(object itemData, IEnumerable<SyncId> changeUnitsToCreate, RecoverableErrorReportingContext recoverableErrorReportingContext, out ItemFieldDictionary updatedKeyAndVersion)
        {
            recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(new NotImplementedException("Modification of cabinet info provider not allowed from remote.")));
            updatedKeyAndVersion = null;
        }

        public void ModifyAndUpdateRemoteItem(object itemData, IEnumerable<SyncId> changeUnitsToUpdate, ItemFieldDictionary keyAndExpectedVersion, RecoverableErrorReportingContext recoverableErrorReportingContext, out ItemFieldDictionary updatedKeyAndVersion)
        {
            recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(new NotImplementedException("Modification of cabinet info provider not allowed from remote.")));
            updatedKeyAndVersion = null;
        }

        public void ModifyLocalItem(ItemFieldDictionary keyAndExpectedVersion, RecoverableErrorReportingContext recoverableErrorReportingContext, out ItemFieldDictionary updatedKeyAndVersion)
        {
            recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(new NotImplementedException("Modification of cabinet info provider not allowed from remote.")));
            updatedKeyAndVersion = null;
        }

        /// <summary>
        /// The store file is chosen by existence alone: created on first use and reopened on later
        /// sessions.
        /// </summary>
        private void InitializeMetadataStore()
        {
            // Read only for its side effect of loading or creating the replica id file.
            var replicaId = ReplicaId;
            // Create a Metadata Store if it doesn't exist, otherwise open the existing
            if (!System.IO.File.Exists(_replicaMetadataFile))
            {
                _metadataStore = SqlMetadataStore.CreateStore(_replicaMetadataFile);
            }
            else
            {
                _metadataStore = SqlMetadataStore.OpenStore(_replicaMetadataFile);
            }
        }

        /// <summary>
        /// Can be called when no store is open; resetting the field makes a second call do nothing.
        /// </summary>
        private void CloseMetadataStore()
        {
            if (_metadataStore != null)
            {
                _metadataStore.Dispose();
            }
            _metadataStore = null;
        }

        /// <summary>
        /// Opens the store, removes deleted-item metadata older than timespan through
        /// SimpleSyncServices, then closes it. It reuses the _metadataStore field, so it has to run
        /// outside a session, or it would replace the store a session opened.
        /// </summary>
        public void CleanupDeletedItems(TimeSpan timespan)
        {
            InitializeMetadataStore();
            var syncServices = new SimpleSyncServices(_idFormats, _metadataStore, ReplicaId, CultureInfo.CurrentCulture, PROVIDER_VERSION);
            syncServices.CleanupDeletedItems(timespan);
            CloseMetadataStore();
        }

        /// <summary>
        /// The first call mints a random Guid id and writes it; later calls read that id back, so
        /// the replica keeps one identity across runs.
        /// </summary>
        private static SyncId GetReplicaIdFromFile(string replicaIdFile)
        {
            SyncId syncId;
            if (!File.Exists(replicaIdFile))
            {
                // A Guid SyncId is 16 bytes, matching the fixed 16-byte ReplicaIdFormat.
                syncId = new SyncId(Guid.NewGuid());
                WriteReplicaIdToFile(replicaIdFile, syncId);
            }
            else
            {
                // if replica id file already exists, read the replica id from the file
                syncId = ReadReplicaIdFromFile(replicaIdFile);
            }
            return syncId;
        }

        /// <summary>
        /// FileMode.Create overwrites any existing file. A serialization failure is written to the
        /// console and rethrown, and the stream is closed in the finally block either way.
        /// </summary>
        private static void WriteReplicaIdToFile(string file, SyncId replicaId)
        {
            var fileStream = new FileStream(file, FileMode.Create);
            var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            try
            {
                formatter.Serialize(fileStream, replicaId);
            }
            catch (System.Runtime.Serialization.SerializationException e)
            {
                Console.WriteLine("Failed to serialize replica id to file. Reason: " + e.Message);
                throw;
            }
            finally
            {
                fileStream.Close();
            }
        }

        /// <summary>
        /// FileMode.Open throws if the file is missing; the file must hold a serialized SyncId,
        /// otherwise the cast or the deserialization fails and the exception is rethrown after a
        /// console message.
        /// </summary>
        private static SyncId ReadReplicaIdFromFile(string file)
        {
            var fileStream = new FileStream(file, FileMode.Open);
            var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            SyncId syncId;
            try
            {
                syncId = (SyncId)formatter.Deserialize(fileStream);
            }
            catch (System.Runtime.Serialization.SerializationException e)
            {
                Console.WriteLine("Failed to deserialize replica id from file. Reason: " + e.Message);
                throw;
            }
            finally
            {
                fileStream.Close();
            }
            return syncId;
        }
    }
}
