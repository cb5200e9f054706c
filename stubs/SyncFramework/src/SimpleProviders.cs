// Stand-in for Microsoft Sync Framework 2.1 (assembly Microsoft.Synchronization), written for this
// project because the framework is not served and runs on Windows only. It holds only the members
// that the project's code calls or overrides; the behaviour is worked out from those callers.
// This file: the simple providers (Microsoft.Synchronization.SimpleProviders) that the project's
// providers derive from, with the metadata they describe their items by.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Synchronization.MetadataStorage;

namespace Microsoft.Synchronization.SimpleProviders
{
    public class ItemField
    {
        public ItemField(uint fieldId, Type fieldType, object value)
        {
            FieldId = fieldId;
            FieldType = fieldType;
            Value = value;
        }
        internal uint FieldId { get; }
        internal Type FieldType { get; }
        public object Value { get; }
    }

    /// <summary>An item's key and version: its field values by field id.</summary>
    public class ItemFieldDictionary : Dictionary<uint, ItemField>
    {
        public void Add(ItemField field) { Add(field.FieldId, field); }
    }

    public class CustomFieldDefinition
    {
        public CustomFieldDefinition(uint fieldId, Type fieldType) : this(fieldId, fieldType, 0) { }
        public CustomFieldDefinition(uint fieldId, Type fieldType, int maxLength)
        {
            FieldId = fieldId;
            FieldType = fieldType;
            MaxLength = maxLength;
        }
        internal uint FieldId { get; }
        internal Type FieldType { get; }
        internal int MaxLength { get; }
    }

    /// <summary>The fields whose values identify an item; the first rule of a schema is the one used.</summary>
    public class IdentityRule
    {
        public IdentityRule(IEnumerable<uint> identityFieldIds) { IdentityFieldIds = identityFieldIds.ToArray(); }
        public IEnumerable<uint> IdentityFieldIds { get; }
    }

    public class ItemMetadataSchema
    {
        public ItemMetadataSchema(IEnumerable<CustomFieldDefinition> customFields, IEnumerable<IdentityRule> identityRules)
        {
            CustomFields = customFields.ToArray();
            IdentityRules = identityRules.ToArray();
        }
        internal CustomFieldDefinition[] CustomFields { get; }
        public IEnumerable<IdentityRule> IdentityRules { get; }
    }

    /// <summary>Collects what a provider reports about the change it is asked to load or apply.</summary>
    public class RecoverableErrorReportingContext
    {
        internal RecoverableErrorReportingContext() { }
        internal List<RecoverableErrorData> Errors { get; } = new List<RecoverableErrorData>();
        internal ItemFieldDictionary ConflictingLocalItem { get; private set; }
        internal bool Failed { get { return Errors.Count > 0; } }

        public void RecordRecoverableErrorForChange(RecoverableErrorData recoverableErrorData) { Errors.Add(recoverableErrorData); }

        /// <summary>Called from InsertItem when a local item with the same key is already there.</summary>
        public void RecordConstraintError(ItemFieldDictionary conflictingLocalItem) { ConflictingLocalItem = conflictingLocalItem; }
    }

    public enum LocalItemChangeType { CreateWithUpload, UpdateWithUpload, DeleteWithoutUpload }

    public class LocalItemChange
    {
        public LocalItemChange(ItemFieldDictionary keyAndVersion, LocalItemChangeType localItemChangeType)
        {
            KeyAndVersion = keyAndVersion;
            LocalItemChangeType = localItemChangeType;
        }
        public ItemFieldDictionary KeyAndVersion { get; }
        public LocalItemChangeType LocalItemChangeType { get; }
    }

    public class FullEnumerationContext
    {
        internal FullEnumerationContext() { }
        internal List<ItemFieldDictionary> Items { get; private set; }

        /// <summary>Reports the provider's items; every item reported in one session is its whole set.</summary>
        public void ReportItems(IEnumerable<ItemFieldDictionary> items)
        {
            if (items == null) throw new ArgumentNullException(nameof(items));
            (Items ?? (Items = new List<ItemFieldDictionary>())).AddRange(items.Where(i => i != null));
        }
    }

    public class AnchorEnumerationContext
    {
        internal AnchorEnumerationContext() { }
        internal List<LocalItemChange> Changes { get; private set; }
        internal byte[] NewAnchor { get; private set; }

        /// <summary>Reports the changes made since the anchor handed to EnumerateChanges, and the anchor to
        /// hand to the next enumeration.</summary>
        public void ReportChanges(IEnumerable<LocalItemChange> localChanges, byte[] updatedAnchor)
        {
            if (localChanges == null) throw new ArgumentNullException(nameof(localChanges));
            (Changes ?? (Changes = new List<LocalItemChange>())).AddRange(localChanges.Where(c => c != null && c.KeyAndVersion != null));
            NewAnchor = updatedAnchor;
        }
    }

    public class SimpleSyncItemConflictingEventArgs : EventArgs
    {
        internal SimpleSyncItemConflictingEventArgs() { }
        internal ConflictResolutionAction? Action { get; private set; }
        public void SetResolutionAction(ConflictResolutionAction action) { Action = action; }
    }

    public class SimpleSyncItemConstraintEventArgs : EventArgs
    {
        internal SimpleSyncItemConstraintEventArgs() { }
        internal ConstraintConflictResolutionAction? Action { get; private set; }
        public void SetResolutionAction(ConstraintConflictResolutionAction action) { Action = action; }
    }

    public abstract class SimpleSyncProvider : SyncProvider
    {
        public abstract SyncIdFormatGroup IdFormats { get; }
        public abstract short ProviderVersion { get; }
        public abstract ItemMetadataSchema MetadataSchema { get; }
        public abstract MetadataStore GetMetadataStore(out SyncId replicaId, out CultureInfo culture);
        public virtual void BeginSession() { }
        public virtual void EndSession() { }
        public abstract object LoadChangeData(ItemFieldDictionary keyAndExpectedVersion, IEnumerable<SyncId> changeUnitsToLoad,
            RecoverableErrorReportingContext recoverableErrorReportingContext);
        public abstract void InsertItem(object itemData, IEnumerable<SyncId> changeUnitsToCreate,
            RecoverableErrorReportingContext recoverableErrorReportingContext, out ItemFieldDictionary keyAndUpdatedVersion,
            out bool commitKnowledgeAfterThisItem);
        public abstract void UpdateItem(object itemData, IEnumerable<SyncId> changeUnitsToUpdate, ItemFieldDictionary keyAndExpectedVersion,
            RecoverableErrorReportingContext recoverableErrorReportingContext, out ItemFieldDictionary keyAndUpdatedVersion,
            out bool commitKnowledgeAfterThisItem);
        public abstract void DeleteItem(ItemFieldDictionary keyAndExpectedVersion,
            RecoverableErrorReportingContext recoverableErrorReportingContext, out bool commitKnowledgeAfterThisItem);

        public event EventHandler<SimpleSyncItemConflictingEventArgs> ItemConflicting;
        public event EventHandler<SimpleSyncItemConstraintEventArgs> ItemConstraint;

        public SyncCallbacks DestinationCallbacks { get; } = new SyncCallbacks();

        /// <summary>Asks for the action on a concurrency conflict: first the DestinationCallbacks
        /// handlers, then the provider's own ItemConflicting handlers, whose choice prevails.</summary>
        internal ConflictResolutionAction OnItemConflicting(object sourceChangeData, object destinationChangeData)
        {
            var callbackArgs = new ItemConflictingEventArgs(sourceChangeData, destinationChangeData);
            DestinationCallbacks.OnItemConflicting(callbackArgs);
            var args = new SimpleSyncItemConflictingEventArgs();
            ItemConflicting?.Invoke(this, args);
            return args.Action ?? callbackArgs.Action ?? ConflictResolutionAction.SourceWins;
        }

        internal ConstraintConflictResolutionAction OnItemConstraint()
        {
            var args = new SimpleSyncItemConstraintEventArgs();
            ItemConstraint?.Invoke(this, args);
            return args.Action ?? ConstraintConflictResolutionAction.SourceWins;
        }
    }

    /// <summary>A provider that reports all its items each session; changes are found by comparing
    /// them with its metadata.</summary>
    public abstract class FullEnumerationSimpleSyncProvider : SimpleSyncProvider
    {
        public abstract void EnumerateItems(FullEnumerationContext context);
    }

    /// <summary>A provider that reports the changes made since an anchor it handed out before.</summary>
    public abstract class AnchorEnumerationSimpleSyncProvider : SimpleSyncProvider
    {
        public abstract void EnumerateChanges(byte[] anchor, AnchorEnumerationContext context);
        public abstract byte[] GetEnumerationAnchor();
    }

    /// <summary>Gives the id of an item that a full enumeration reports for the first time.</summary>
    public interface ISimpleSyncProviderIdGenerator
    {
        SyncId GenerateNewItemId(ItemFieldDictionary keyAndVersion);
    }

    /// <summary>Called on the destination when its handlers choose Merge for a concurrency conflict.</summary>
    public interface ISimpleSyncProviderConcurrencyConflictResolver
    {
        void ResolveUpdateUpdateConflict(object itemData, IEnumerable<SyncId> changeUnitsToMerge, IEnumerable<SyncId> changeUnitsToUpdate,
            ItemFieldDictionary keyAndExpectedVersion, RecoverableErrorReportingContext recoverableErrorReportingContext,
            out ItemFieldDictionary updatedVersion);
        void ResolveLocalDeleteRemoteUpdateConflict(object itemData, IEnumerable<SyncId> changeUnitsToUpdate,
            RecoverableErrorReportingContext recoverableErrorReportingContext, out bool itemWasDeletedAsResultOfResolution,
            out ItemFieldDictionary updatedVersion);
        void ResolveLocalUpdateRemoteDeleteConflict(ItemFieldDictionary keyAndExpectedVersion,
            RecoverableErrorReportingContext recoverableErrorReportingContext, out bool itemWasDeletedAsResultOfResolution);
    }

    /// <summary>Called on the destination when its handlers choose Merge for a constraint conflict.</summary>
    public interface ISimpleSyncProviderConstraintConflictResolver
    {
        void MergeConstraintConflict(object itemData, ConflictVersionInformation conflictVersionInformation, IEnumerable<SyncId> changeUnitsToMerge,
            ItemFieldDictionary localConflictingItem, ItemFieldDictionary keyAndExpectedVersion,
            RecoverableErrorReportingContext recoverableErrorReportingContext, out ItemFieldDictionary updatedKeyAndVersion);
    }

    public class SimpleSyncServices
    {
        private readonly MetadataStore _store;

        public SimpleSyncServices(SyncIdFormatGroup idFormats, MetadataStore metadataStore, SyncId replicaId, CultureInfo culture, short providerVersion)
        {
            _store = metadataStore;
        }

        /// <summary>Drops the tombstones of items deleted longer ago than the given time. A replica that
        /// has not synchronised since will no longer learn of those deletes.</summary>
        public void CleanupDeletedItems(TimeSpan timeSpan)
        {
            ((SqlMetadataStore)_store).CleanupDeletedItems(DateTime.UtcNow - timeSpan);
        }
    }
}
