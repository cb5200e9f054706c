// Stand-in for Microsoft Sync Framework 2.1 (assembly Microsoft.Synchronization), written for this
// project because the framework is not served and runs on Windows only. It holds only the members
// that the project's code calls or overrides; the behaviour is worked out from those callers.
// This file: the synchronisation session between a local and a remote simple provider.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Synchronization.MetadataStorage;
using Microsoft.Synchronization.SimpleProviders;

namespace Microsoft.Synchronization
{
    /// <summary>
    /// Runs a session: both providers open their metadata stores and find their own changes (full
    /// enumeration compared with the stored items, or the changes reported since the stored anchor),
    /// then each pass of the direction sends the source's items that the destination does not hold
    /// yet and applies them through the destination's Insert/Update/DeleteItem, with the conflict
    /// and constraint handling its events choose. Each item carries, per replica, the last change of
    /// that replica it holds; a source item whose changes the destination item already holds is not
    /// sent, and two items that each hold a change the other lacks are in conflict.
    /// </summary>
    public class SyncOrchestrator
    {
        public SyncProvider LocalProvider { get; set; }
        public SyncProvider RemoteProvider { get; set; }
        public SyncDirectionOrder Direction { get; set; }

        public SyncOperationStatistics Synchronize()
        {
            var stats = new SyncOperationStatistics();
            var local = new Replica(LocalProvider, SyncProviderPosition.Local);
            var remote = new Replica(RemoteProvider, SyncProviderPosition.Remote);
            try
            {
                local.Open();
                remote.Open();
                local.DetectChanges();
                remote.DetectChanges();
                if (Direction == SyncDirectionOrder.Download || Direction == SyncDirectionOrder.DownloadAndUpload)
                    Pass(remote, local, stats, false);
                if (Direction != SyncDirectionOrder.Download)
                    Pass(local, remote, stats, true);
                if (Direction == SyncDirectionOrder.UploadAndDownload)
                    Pass(remote, local, stats, false);
            }
            finally
            {
                try { local.Close(); }
                finally { remote.Close(); }
            }
            return stats;
        }

        private static void Pass(Replica source, Replica destination, SyncOperationStatistics stats, bool upload)
        {
            var changes = new List<ItemRecord>();
            foreach (var item in source.Items)
            {
                var held = destination.Get(item.Id);
                if (held == null ? item.Deleted : Holds(held.Versions, item.Versions))
                    continue;
                if (held != null && item.Deleted && held.Deleted)
                    held.Versions = Max(held.Versions, item.Versions);
                else
                    changes.Add(item);
            }
            var callbacks = destination.Provider.DestinationCallbacks;
            callbacks.OnProgressChanged(new SyncStagedProgressEventArgs(SessionProgressStage.DetectingChanges, destination.Position, (uint)changes.Count, (uint)changes.Count));
            int applied = 0;
            for (int i = 0; i < changes.Count; i++)
            {
                if (Apply(source, destination, changes[i]))
                    applied++;
                callbacks.OnProgressChanged(new SyncStagedProgressEventArgs(SessionProgressStage.ApplyingChanges, destination.Position, (uint)i + 1, (uint)changes.Count));
            }
            if (upload)
            {
                stats.UploadChangesTotal += changes.Count;
                stats.UploadChangesApplied += applied;
                stats.UploadChangesFailed += changes.Count - applied;
            }
            else
            {
                stats.DownloadChangesTotal += changes.Count;
                stats.DownloadChangesApplied += applied;
                stats.DownloadChangesFailed += changes.Count - applied;
            }
        }

        /// <summary>Sends one source item; false when it failed (it is then sent again next session).</summary>
        private static bool Apply(Replica source, Replica destination, ItemRecord item)
        {
            object data = null;
            if (!item.Deleted)
            {
                var loadContext = new RecoverableErrorReportingContext();
                data = source.Provider.LoadChangeData(source.KeyAndVersion(item), null, loadContext);
                if (data == null || loadContext.Failed)
                    return Skipped(destination, source.Position, item);
            }
            var held = destination.Get(item.Id);
            if (held == null || Holds(item.Versions, held.Versions))
                return Write(source, destination, item, held, data, false);

            // Both replicas changed the item since they last exchanged it.
            object destinationData = held.Deleted ? null
                : destination.Provider.LoadChangeData(destination.KeyAndVersion(held), null, new RecoverableErrorReportingContext());
            var action = destination.Provider.OnItemConflicting(data, destinationData);
            var resolver = destination.Provider as ISimpleSyncProviderConcurrencyConflictResolver;
            if (action != ConflictResolutionAction.Merge || resolver == null)
                return Write(source, destination, item, held, data, true);

            var context = new RecoverableErrorReportingContext();
            ItemFieldDictionary version = null;
            bool deleted = false;
            if (item.Deleted)
                resolver.ResolveLocalUpdateRemoteDeleteConflict(destination.KeyAndVersion(held), context, out deleted);
            else if (held.Deleted)
                resolver.ResolveLocalDeleteRemoteUpdateConflict(data, null, context, out deleted, out version);
            else
                resolver.ResolveUpdateUpdateConflict(data, null, null, destination.KeyAndVersion(held), context, out version);
            if (context.Failed)
                return Skipped(destination, destination.Position, item);
            Settle(destination, item, held, version, deleted, true);
            return true;
        }

        /// <summary>Applies the source item as it is: insert, update or delete.</summary>
        private static bool Write(Replica source, Replica destination, ItemRecord item, ItemRecord held, object data, bool conflict)
        {
            var context = new RecoverableErrorReportingContext();
            ItemFieldDictionary version = null;
            bool commit;
            if (item.Deleted)
                destination.Provider.DeleteItem(destination.KeyAndVersion(held), context, out commit);
            else if (held == null || held.Deleted)
            {
                destination.Provider.InsertItem(data, null, context, out version, out commit);
                if (context.ConflictingLocalItem != null)
                    return Constraint(source, destination, item, held, data, context.ConflictingLocalItem);
            }
            else
                destination.Provider.UpdateItem(data, null, destination.KeyAndVersion(held), context, out version, out commit);
            // A failed change is sent again next session, unless the provider asked to commit it anyway.
            if (context.Failed && !commit)
                return Skipped(destination, destination.Position, item);
            Settle(destination, item, held, version ?? (held == null ? source.KeyAndVersion(item) : null), item.Deleted, conflict);
            return !context.Failed || Skipped(destination, destination.Position, item);
        }

        /// <summary>An insert met a local item with the same key: the destination's ItemConstraint
        /// handlers choose to overwrite it (SourceWins), merge into it (Merge) or keep it
        /// (MergeWithLocalItem); the incoming item then takes the local item's place.</summary>
        private static bool Constraint(Replica source, Replica destination, ItemRecord item, ItemRecord held, object data, ItemFieldDictionary localItem)
        {
            var action = destination.Provider.OnItemConstraint();
            var context = new RecoverableErrorReportingContext();
            ItemFieldDictionary version = localItem;
            if (action == ConstraintConflictResolutionAction.SourceWins)
                destination.Provider.UpdateItem(data, null, localItem, context, out version, out bool commit);
            else if (action == ConstraintConflictResolutionAction.Merge)
            {
                if (destination.Provider is ISimpleSyncProviderConstraintConflictResolver resolver)
                    resolver.MergeConstraintConflict(data, null, null, localItem, localItem, context, out version);
                else
                    context.RecordRecoverableErrorForChange(new RecoverableErrorData(new NotSupportedException("The provider cannot merge constraint conflicts.")));
            }
            if (context.Failed)
                return Skipped(destination, destination.Position, item);
            var local = destination.Live(localItem);
            if (local != null)
                destination.Forget(local);
            var versions = Max(Max(item.Versions, local?.Versions), held?.Versions);
            var record = destination.Put(held ?? new ItemRecord { Id = item.Id }, version ?? localItem, false);
            record.Versions = versions;
            if (action == ConstraintConflictResolutionAction.MergeWithLocalItem)
                destination.Stamp(record);
            else
                item.Versions = Max(versions, null);
            return true;
        }

        /// <summary>Records at the destination what an applied change left there. After a conflict both
        /// items hold both sides' changes; if the destination's outcome differs from the source item
        /// (one deleted, the other not) it becomes a new change of the destination.</summary>
        private static void Settle(Replica destination, ItemRecord item, ItemRecord held, ItemFieldDictionary version, bool deleted, bool conflict)
        {
            var record = destination.Put(held ?? new ItemRecord { Id = item.Id }, version, deleted);
            record.Versions = Max(item.Versions, held?.Versions);
            if (!conflict)
                return;
            if (deleted == item.Deleted)
                item.Versions = Max(record.Versions, null);
            else
                destination.Stamp(record);
        }

        private static bool Skipped(Replica destination, SyncProviderPosition reporting, ItemRecord item)
        {
            destination.Provider.DestinationCallbacks.OnItemChangeSkipped(
                new ItemChangeSkippedEventArgs(reporting, SessionProgressStage.ApplyingChanges, new ItemChange(SyncId.FromHex(item.Id))));
            return false;
        }

        /// <summary>True when the versions a hold every change the versions b hold.</summary>
        private static bool Holds(Dictionary<string, ulong> a, Dictionary<string, ulong> b)
        {
            return b.All(v => a.TryGetValue(v.Key, out ulong tick) && tick >= v.Value);
        }

        private static Dictionary<string, ulong> Max(Dictionary<string, ulong> a, Dictionary<string, ulong> b)
        {
            var max = new Dictionary<string, ulong>(a);
            if (b != null)
                foreach (var v in b)
                    if (!max.TryGetValue(v.Key, out ulong tick) || tick < v.Value)
                        max[v.Key] = v.Value;
            return max;
        }
    }

    /// <summary>One provider of a session with its metadata store, indexed by item id and by the key
    /// (identity fields) of its live items.</summary>
    internal sealed class Replica
    {
        private readonly Dictionary<string, ItemRecord> _byId = new Dictionary<string, ItemRecord>();
        private readonly Dictionary<string, ItemRecord> _liveByKey = new Dictionary<string, ItemRecord>();
        private SqlMetadataStore _store;
        private bool _begun;
        private string _self;
        private uint[] _identity;

        internal Replica(SyncProvider provider, SyncProviderPosition position)
        {
            Provider = provider as SimpleSyncProvider ?? throw new InvalidOperationException(position + "Provider must be a simple sync provider.");
            Position = position;
        }

        internal SimpleSyncProvider Provider { get; }
        internal SyncProviderPosition Position { get; }
        internal IEnumerable<ItemRecord> Items { get { return _store.Data.Items; } }

        internal void Open()
        {
            _store = Provider.GetMetadataStore(out SyncId replicaId, out CultureInfo culture) as SqlMetadataStore
                ?? throw new InvalidOperationException("The provider gave no metadata store.");
            _self = replicaId.Hex;
            Provider.BeginSession();
            _begun = true;
            _identity = Provider.MetadataSchema.IdentityRules.FirstOrDefault()?.IdentityFieldIds.ToArray()
                ?? throw new InvalidOperationException("The metadata schema has no identity rule.");
            foreach (var item in _store.Data.Items)
            {
                if (item.Versions == null) item.Versions = new Dictionary<string, ulong>();
                _byId[item.Id] = item;
                if (!item.Deleted) _liveByKey[KeyOf(item.Fields)] = item;
            }
        }

        internal void Close()
        {
            try { _store?.Save(); }
            finally { if (_begun) Provider.EndSession(); }
        }

        internal void DetectChanges()
        {
            if (Provider is FullEnumerationSimpleSyncProvider full)
            {
                var context = new FullEnumerationContext();
                full.EnumerateItems(context);
                if (context.Items == null)
                    return;
                var reported = new HashSet<string>();
                foreach (var item in context.Items)
                    reported.Add(KeyOf(Record(item, full as ISimpleSyncProviderIdGenerator).Fields));
                foreach (var gone in _liveByKey.Where(i => !reported.Contains(i.Key)).Select(i => i.Value).ToList())
                    Stamp(Put(gone, (List<FieldRecord>)null, true));
            }
            else if (Provider is AnchorEnumerationSimpleSyncProvider anchored)
            {
                byte[] current = anchored.GetEnumerationAnchor();
                if (current != null && _store.Data.Anchor != null && current.SequenceEqual(_store.Data.Anchor))
                    return;
                var context = new AnchorEnumerationContext();
                anchored.EnumerateChanges(_store.Data.Anchor, context);
                if (context.Changes == null)
                    return;
                foreach (var change in context.Changes)
                {
                    if (change.LocalItemChangeType != LocalItemChangeType.DeleteWithoutUpload)
                        Record(change.KeyAndVersion, null);
                    else if (Live(change.KeyAndVersion) is ItemRecord deleted)
                        Stamp(Put(deleted, (List<FieldRecord>)null, true));
                }
                _store.Data.Anchor = context.NewAnchor;
            }
        }

        /// <summary>Notes an item as the provider reports it: new key, new item; other field values, a change.</summary>
        private ItemRecord Record(ItemFieldDictionary keyAndVersion, ISimpleSyncProviderIdGenerator ids)
        {
            var fields = ToRecords(keyAndVersion);
            if (_liveByKey.TryGetValue(KeyOf(fields), out ItemRecord item))
            {
                if (fields.Count == item.Fields.Count && fields.Zip(item.Fields, (a, b) => a.Id == b.Id && a.Value == b.Value).All(same => same))
                    return item;
            }
            else
            {
                var id = ids?.GenerateNewItemId(keyAndVersion) ?? new SyncId(Guid.NewGuid());
                if (_byId.TryGetValue(id.Hex, out ItemRecord reused)) Forget(reused);
                item = new ItemRecord { Id = id.Hex, Versions = new Dictionary<string, ulong>() };
            }
            Stamp(Put(item, fields, false));
            return item;
        }

        internal ItemRecord Get(string id) { return _byId.TryGetValue(id, out ItemRecord item) ? item : null; }

        internal ItemRecord Live(ItemFieldDictionary keyAndVersion)
        {
            return _liveByKey.TryGetValue(KeyOf(ToRecords(keyAndVersion)), out ItemRecord item) ? item : null;
        }

        /// <summary>Makes the item a change of this replica.</summary>
        internal void Stamp(ItemRecord item) { item.Versions[_self] = ++_store.Data.Tick; }

        /// <summary>Stores the item with new fields (null keeps its own) and its live or deleted state.</summary>
        internal ItemRecord Put(ItemRecord item, ItemFieldDictionary keyAndVersion, bool deleted)
        {
            return Put(item, keyAndVersion == null ? null : ToRecords(keyAndVersion), deleted);
        }

        private ItemRecord Put(ItemRecord item, List<FieldRecord> fields, bool deleted)
        {
            Unindex(item);
            if (fields != null) item.Fields = fields;
            if (deleted && !item.Deleted) item.DeletedAt = DateTime.UtcNow;
            item.Deleted = deleted;
            if (item.Versions == null) item.Versions = new Dictionary<string, ulong>();
            if (!_byId.ContainsKey(item.Id))
            {
                _byId[item.Id] = item;
                _store.Data.Items.Add(item);
            }
            if (!deleted) _liveByKey[KeyOf(item.Fields)] = item;
            return item;
        }

        internal void Forget(ItemRecord item)
        {
            Unindex(item);
            _byId.Remove(item.Id);
            _store.Data.Items.Remove(item);
        }

        private void Unindex(ItemRecord item)
        {
            if (item.Fields != null && _liveByKey.TryGetValue(KeyOf(item.Fields), out ItemRecord indexed) && indexed == item)
                _liveByKey.Remove(KeyOf(item.Fields));
        }

        internal ItemFieldDictionary KeyAndVersion(ItemRecord item)
        {
            var fields = new ItemFieldDictionary();
            foreach (var f in item.Fields)
            {
                var type = Type.GetType(f.Type) ?? typeof(string);
                object value = f.Value == null ? null
                    : type == typeof(byte[]) ? Convert.FromBase64String(f.Value)
                    : Convert.ChangeType(f.Value, type, CultureInfo.InvariantCulture);
                fields.Add(new ItemField(f.Id, type, value));
            }
            return fields;
        }

        private string KeyOf(List<FieldRecord> fields)
        {
            return string.Join("\u001f", _identity.Select(id => fields.FirstOrDefault(f => f.Id == id)?.Value ?? "\0"));
        }

        private static List<FieldRecord> ToRecords(ItemFieldDictionary keyAndVersion)
        {
            return keyAndVersion.OrderBy(f => f.Key).Select(f => new FieldRecord
            {
                Id = f.Key,
                Type = (f.Value.FieldType ?? f.Value.Value?.GetType() ?? typeof(string)).FullName,
                Value = f.Value.Value == null ? null
                    : f.Value.Value is byte[] bytes ? Convert.ToBase64String(bytes)
                    : Convert.ToString(f.Value.Value, CultureInfo.InvariantCulture)
            }).ToList();
        }
    }
}
