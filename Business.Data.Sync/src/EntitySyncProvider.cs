/*
 * Connects one Entity Framework DbSet to the Microsoft Sync Framework as an anchor-based simple
 * sync provider. The framework starts a session through GetMetadataStore, which loads or creates a
 * replica id file and a SQL metadata file for the entity type in the current directory.
 * EnumerateChanges then reports rows changed since a stored anchor, and LoadChangeData hands rows
 * out wrapped in ItemTransfer. InsertItem, UpdateItem and DeleteItem apply incoming changes,
 * finding rows by the first identity field of the model's metadata schema. EndSession disposes the
 * metadata store, which sits in a field that CleanupDeletedItems also opens and closes, and
 * several conflict callbacks record a recoverable error instead of resolving.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using System.Data.Entity;

using Microsoft.Synchronization;
using Microsoft.Synchronization.MetadataStorage;
using Microsoft.Synchronization.SimpleProviders;

using System.IO;

namespace Business.Data.Sync
{
    /// <summary>
    /// One instance serves one entity type, and its two state files are named after that type, so
    /// two providers for the same type in the same working directory share one replica id and one
    /// metadata store.
    /// </summary>
    public class EntitySyncProvider : AnchorEnumerationSimpleSyncProvider, ISimpleSyncProviderConcurrencyConflictResolver, ISimpleSyncProviderConstraintConflictResolver
    {
        /// <summary>
        /// Reported as ProviderVersion and also passed to SimpleSyncServices in CleanupDeletedItems
        /// over the same metadata store, so one constant keeps both uses in step.
        /// </summary>
        private const short PROVIDER_VERSION = 1;

        /// <summary>
        /// Open only between InitializeMetadataStore and CloseMetadataStore; null before the first
        /// session and after each close.
        /// </summary>
        private SqlMetadataStore _metadataStore;
        private string _replicaMetadataFile;
        private string _replicaIdFile;

        /// <summary>
        /// Null until ReplicaId is first read, then cached for the life of this instance.
        /// </summary>
        private SyncId _replicaId;
        private SyncIdFormatGroup _idFormats;

        private Type _outputDataModel = null;
        private DbSet _dbSet = null;

        private ItemMetadataSchema _schema;

        public EntitySyncProvider(DbSet context, Type dataModel)
        {
            _dbSet = context;
            _outputDataModel = dataModel;

            // Both paths depend on the working directory at construction time; for a type
            // Shop.Order run from C:\app the files are C:\app\Shop.Order.Metadata and
            // C:\app\Shop.Order.Replicaid, and a different working directory means a fresh replica
            // id and empty metadata.
            _replicaMetadataFile = Environment.CurrentDirectory + "\\" + dataModel.ToString() + ".Metadata";
            _replicaIdFile = Environment.CurrentDirectory + "\\" + dataModel.ToString() + ".Replicaid";
            _idFormats = new SyncIdFormatGroup();

            // Item ids are fixed at 24 bytes, so every SyncId built for a row must have exactly
            // that length.
            _idFormats.ItemIdFormat.IsVariableLength = false;
            _idFormats.ItemIdFormat.Length = 24;
            // Replica ids are fixed at 16 bytes, the size of the Guid that GetReplicaIdFromFile
            // creates or reads back.
            _idFormats.ReplicaIdFormat.IsVariableLength = false;
            _idFormats.ReplicaIdFormat.Length = 16;
        }

        public SyncId ReplicaId
        {
            get
            {
                // The first read either loads the id from its file or creates a new Guid and
                // writes it, so the file exists after this property is read once.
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

        public override void BeginSession()
        {
            // Do nothing
        }

        public override MetadataStore GetMetadataStore(out SyncId replicaId, out System.Globalization.CultureInfo culture)
        {
            // Open provider metadata file or create if none available
            InitializeMetadataStore();

            // Already cached by InitializeMetadataStore above, so this read does not touch the
            // file again.
            replicaId = this.ReplicaId;
            culture = System.Globalization.CultureInfo.CurrentCulture;

            return _metadataStore;
        }

        public override short ProviderVersion
        {
            get { return PROVIDER_VERSION; }
        }

        public override ItemMetadataSchema MetadataSchema
        {
            get
            {
                if (_schema == null)
                {
                    // Built once from the model type and cached; its identity rules decide which
                    // field LoadChangeData, UpdateItem and DeleteItem use as the row key.
                    _schema = _outputDataModel.GetMetadataSchema();
                }
                return _schema;
            }
        }

        public override void EnumerateChanges(byte[] anchor, AnchorEnumerationContext context)
        {
            // The anchor is read before the changes are collected. A row changed between the two
            // calls may be sent again on the next run, but it does not fall behind the anchor.
            byte[] newAnchor = _dbSet.GetAnchor();
            // The changes since the stored anchor are reported together with the new anchor, which
            // becomes the starting point of the next enumeration.
            context.ReportChanges(_dbSet.GetItemChanges(anchor), newAnchor);
        }

        public override byte[] GetEnumerationAnchor()
        {
            return _dbSet.GetAnchor();
        }

        public override object LoadChangeData(ItemFieldDictionary keyAndExpectedVersion, IEnumerable<SyncId> changeUnitsToLoad, RecoverableErrorReportingContext recoverableErrorReportingContext)
        {
            IDictionary<uint, ItemField> keyAndExpectedVersionAsDict = keyAndExpectedVersion;

            // Find the key of the item to be loaded
            object key = null;
            // Only the first field of the first identity rule is used as the key; with no rule or
            // an empty field list the key stays null and null is handed to GetRow.
            IdentityRule[] rules = MetadataSchema.IdentityRules.ToArray();
            if (rules.Count() > 0)
            {
                IdentityRule firstRule = rules.First();
                if (firstRule.IdentityFieldIds != null && firstRule.IdentityFieldIds.Count() > 0)
                {
                    uint fieldId = firstRule.IdentityFieldIds.First();
                    key = keyAndExpectedVersionAsDict[fieldId].Value;
                }
            }
            object item = _dbSet.GetRow(key);
            // A missing row yields null rather than an ItemTransfer.
            if (item == null)
            {
                return null;
            }
            // The wrapper pairs the row with its sync id; InsertItem and UpdateItem on the
            // receiving side read these back through Id and ItemData.
            return new ItemTransfer(item.GetSyncId(), item);
        }

        public override void InsertItem(
            object itemData,
            IEnumerable<SyncId> changeUnitsToCreate,
            RecoverableErrorReportingContext recoverableErrorReportingContext,
            out ItemFieldDictionary keyAndUpdatedVersion,
            out bool commitKnowledgeAfterThisItem)
        {
            // The incoming item must be an ItemTransfer, as produced by LoadChangeData; any other
            // type makes this cast throw InvalidCastException.
            ItemTransfer item = (ItemTransfer)itemData;

            object itemData2 = item.ItemData;
            object itemId = item.Id;

            // Check if resource already exists
            object tmp;

            // A non-null result from Contains is used as the row key for GetRow, both here when
            // the id already exists and after the save below.
            if ((tmp = _dbSet.Contains(itemId)) == null)
            {
                // Stays null unless the insert, save and re-lookup all succeed, so a null from
                // Insert, Contains or GetRow leaves the framework without a key and version.
                keyAndUpdatedVersion = null;

                DbContext contextT = _dbSet.GetContext();

                var obj = _dbSet.Insert(itemData2);

                if (obj != null)
                {
                    // Changes are saved before the lookup below, whose row supplies the key and
                    // version fields returned to the framework.
                    contextT.SaveChanges();

                    tmp = _dbSet.Contains(itemId);
                    if (tmp != null)
                    {
                        obj = _dbSet.GetRow(tmp);
                        if (obj != null)
                        {
                            keyAndUpdatedVersion = obj.CreateItemFieldDictionary();
                        }
                    }
                }
            }
            else
            {
                // We had a collision in unique constraints
                recoverableErrorReportingContext.RecordConstraintError(_dbSet.GetRow(tmp).CreateItemFieldDictionary());
                keyAndUpdatedVersion = null;
            }
            // Knowledge is never committed after a single item in InsertItem, UpdateItem or
            // DeleteItem, leaving the commit to the end of the batch.
            commitKnowledgeAfterThisItem = false;
        }

        public override void UpdateItem(
            object itemData,
            IEnumerable<SyncId> changeUnitsToUpdate,
            ItemFieldDictionary keyAndExpectedVersion,
            RecoverableErrorReportingContext recoverableErrorReportingContext,
            out ItemFieldDictionary keyAndUpdatedVersion,
            out bool commitKnowledgeAfterThisItem)
        {
            ItemTransfer item = (ItemTransfer)itemData;
            object itemData2 = item.ItemData;
            object itemId = item.Id;
            // The base dictionary view allows lookup by field id, as in LoadChangeData.
            IDictionary<uint, ItemField> keyAndExpectedVersionAsDict = keyAndExpectedVersion;

            // Find the key of the item to be updated
            IdentityRule[] rules = MetadataSchema.IdentityRules.ToArray<IdentityRule>();
            if (rules.Count() > 0)
            {
                IdentityRule firstRule = rules.First();
                if (firstRule.IdentityFieldIds != null && firstRule.IdentityFieldIds.Count() > 0)
                {
                    uint fieldId = firstRule.IdentityFieldIds.First();
                    object key = keyAndExpectedVersionAsDict[fieldId].Value;

                    // On success the expected version is echoed back unchanged as the updated
                    // version.
                    if (_dbSet.Update(key, itemData2))
                    {
                        keyAndUpdatedVersion = keyAndExpectedVersion;
                    }
                    else
                    {
                        // A false result from Update is treated as a missing row and reported as
                        // recoverable, so the rest of the batch goes on.
                        recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(new Exception("Item not found in the store")));
                        keyAndUpdatedVersion = null;
                    }
                    commitKnowledgeAfterThisItem = false;
                    return;
                }
            }

            // Reached only when the schema gives no identity field, and reported the same way as a
            // missing row.
            recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(new Exception("Item not found in the store")));
            keyAndUpdatedVersion = null;
            commitKnowledgeAfterThisItem = false;
        }

        public override void DeleteItem(
            ItemFieldDictionary keyAndExpectedVersion,
            RecoverableErrorReportingContext recoverableErrorReportingContext,
            out bool commitKnowledgeAfterThisItem)
        {
            IDictionary<uint, ItemField> keyAndExpectedVersionAsDict = keyAndExpectedVersion;

            // Find the key of the item to be deleted
            IdentityRule[] rules = MetadataSchema.IdentityRules.ToArray<IdentityRule>();
            if (rules.Count() > 0)
            {
                IdentityRule firstRule = rules.First();
                if (firstRule.IdentityFieldIds != null && firstRule.IdentityFieldIds.Count() > 0)
                {
                    uint fieldId = firstRule.IdentityFieldIds.First();
                    object key = keyAndExpectedVersionAsDict[fieldId].Value;

                    // A false result from Delete is reported as a missing row; when the schema
                    // gives no identity field the method returns without deleting or reporting
                    // anything.
                    if (!_dbSet.Delete(key))
                    {
                        recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(new Exception("Item not found in the store")));
                    }
                }
            }

            commitKnowledgeAfterThisItem = false;
        }

        public override void EndSession()
        {
            // Close provider metadata file
            CloseMetadataStore();
        }

        #region Conflict resolution operations (not handling them now)

        /// <summary>
        /// Records a recoverable error, leaves the local item deleted and returns no version.
        /// </summary>
        public void ResolveLocalDeleteRemoteUpdateConflict(
            object itemData,
            IEnumerable<SyncId> changeUnitsToUpdate,
            RecoverableErrorReportingContext recoverableErrorReportingContext,
            out bool itemWasDeletedAsResultOfResolution,
            out ItemFieldDictionary updatedVersion)
        {
            recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(new Exception("Only handling update-update conflicts")));
            itemWasDeletedAsResultOfResolution = false;
            updatedVersion = null;
        }

        /// <summary>
        /// Records a recoverable error and reports that the local item was not deleted.
        /// </summary>
        public void ResolveLocalUpdateRemoteDeleteConflict(
            ItemFieldDictionary keyAndExpectedVersion,
            RecoverableErrorReportingContext recoverableErrorReportingContext,
            out bool itemWasDeletedAsResultOfResolution)
        {
            recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(new Exception("Only handling update-update conflicts")));
            itemWasDeletedAsResultOfResolution = false;
        }

        /// <summary>
        /// Casts the incoming data and returns a null version without touching the store or
        /// recording an error.
        /// </summary>
        public void ResolveUpdateUpdateConflict(
            object itemData,
            IEnumerable<SyncId> changeUnitsToMerge,
            IEnumerable<SyncId> changeUnitsToUpdate,
            ItemFieldDictionary keyAndExpectedVersion,
            RecoverableErrorReportingContext recoverableErrorReportingContext,
            out ItemFieldDictionary updatedVersion)
        {
            ItemTransfer argItem = (ItemTransfer)itemData;
            updatedVersion=null;
        }

        /// <summary>
        /// Casts the incoming data and returns a null key and version without touching the store or
        /// recording an error.
        /// </summary>
        public void MergeConstraintConflict(
            object itemData,
            ConflictVersionInformation conflictVersionInformation,
            IEnumerable<SyncId> changeUnitsToMerge,
            ItemFieldDictionary localConflictingItem,
            ItemFieldDictionary keyAndExpectedVersion,
            RecoverableErrorReportingContext recoverableErrorReportingContext,
            out ItemFieldDictionary updatedKeyAndVersion)
        {
            ItemTransfer argItem = (ItemTransfer)itemData;
            updatedKeyAndVersion = null;
        }

        public void ModifyAndInsertRemoteItem(
            object itemData,
            IEnumerable<SyncId> changeUnitsToCreate,
            RecoverableErrorReportingContext recoverableErrorReportingContext,
            out ItemFieldDictionary updatedKeyAndVersion)
        {
            // Records a recoverable error without inserting anything.
            recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(new Exception("Only handling merges")));
            updatedKeyAndVersion = null;
        }

        public void ModifyAndUpdateRemoteItem(
            object itemData,
            IEnumerable<SyncId> changeUnitsToUpdate,
            ItemFieldDictionary keyAndExpectedVersion,
            RecoverableErrorReportingContext recoverableErrorReportingContext,
            out ItemFieldDictionary updatedKeyAndVersion)
        {
            // Records a recoverable error without updating anything.
            recoverableErrorReportingContext.RecordRecoverableErrorForChange(new RecoverableErrorData(new Exception("Only handling merges")));
            updatedKeyAndVersion = null;
        }

        public void ModifyLocalItem(
            ItemFieldDictionary keyAndExpectedVersion,
            RecoverableErrorReportingContext recoverableErrorReportingContext,
            out ItemFieldDictionary updatedKeyAndVersion)
        {
            // Returns a null key and version without touching the store or recording an error.
            updatedKeyAndVersion = null;
        }

        #endregion Conflict resolution operations

        #region Helper

        private void InitializeMetadataStore()
        {
            // Reading ReplicaId first creates the replica id file if needed, so both state files
            // exist once the store is open.
            SyncId tmp = this.ReplicaId;
            if (!File.Exists(_replicaMetadataFile))
            {
                // The first run for a type creates the metadata file; later runs reopen it,
                // keeping the knowledge and tombstones of earlier sessions.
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
            {
                _metadataStore.Dispose();
            }
            // Reset to null so a later InitializeMetadataStore starts from a clean field and a
            // second close does nothing.
            _metadataStore = null;
        }

        #endregion

        /// <summary>
        /// Clear out old tombstones
        /// </summary>
        /// <param name="timespan"></param>
        public void CleanupDeletedItems(TimeSpan timespan)
        {
            // Opens the store through the same shared field used by sessions and closes it
            // afterwards, so calling this during a sync session would replace and then dispose
            // that session's store.
            InitializeMetadataStore();
            SimpleSyncServices simpleSyncServices = new SimpleSyncServices(_idFormats,
                _metadataStore,
                this.ReplicaId,
                System.Globalization.CultureInfo.CurrentCulture,
                PROVIDER_VERSION);

            // Removes deletion metadata older than the given span.
            simpleSyncServices.CleanupDeletedItems(timespan);
            // Not reached when cleanup throws, leaving the store open until the next close.
            CloseMetadataStore();
        }

        #region Replica Id methods

        private static SyncId GetReplicaIdFromFile(string replicaIdFile)
        {
            SyncId replicaId;
            if (File.Exists(replicaIdFile))
            {
                replicaId = ReadReplicaIdFromFile(replicaIdFile);
            }
            else
            {
                // A new Guid is written at once, so every later run for this type and working
                // directory reuses the same replica id.
                replicaId = new SyncId(Guid.NewGuid());
                WriteReplicaIdToFile(replicaIdFile, replicaId);
            }
            return replicaId;
        }

        private static void WriteReplicaIdToFile(string file, SyncId replicaId)
        {
            // FileMode.Create truncates any existing file, so the file ends up holding exactly the
            // 16 bytes of the Guid.
            var stream = new FileStream(file, FileMode.Create);

            try
            {
                byte[] rawId = replicaId.GetGuidId().ToByteArray();
                stream.Write(rawId, 0, rawId.Length);
            }
            catch (IOException e)
            {
                // The error is logged and rethrown, and the finally block still closes the stream.
                Console.WriteLine("Failed to serialize replica id to file. Reason: " + e.Message);
                throw;
            }
            finally
            {
                stream.Close();
            }
        }

        private static SyncId ReadReplicaIdFromFile(string file)
        {
            SyncId replicaId;
            var stream = new FileStream(file, FileMode.Open);

            try
            {
                var reader = new BinaryReader(stream);
                // ReadBytes returns fewer bytes when the file is short; a 10-byte file gives a
                // 10-byte array, and the Guid constructor then throws ArgumentException, which is
                // caught below.
                replicaId = new SyncId(new Guid(reader.ReadBytes(16)));
            }
            catch (ArgumentException e)
            {
                Console.WriteLine("Failed to deserialize replica id from file. Reason: " + e.Message);
                // Logged and rethrown so the caller of ReplicaId sees the failure, and the finally
                // block still closes the stream.
                throw;
            }
            finally
            {
                stream.Close();
            }
            return replicaId;
        }

        #endregion
    }
}
