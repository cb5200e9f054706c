// Stand-in for Microsoft Sync Framework 2.1 (assembly Microsoft.Synchronization), written for this
// project because the framework is not served and runs on Windows only. It holds only the members
// that the project's code calls or overrides; the behaviour is worked out from those callers.
// This file: the core types of the Microsoft.Synchronization namespace.
using System;
using System.Linq;

namespace Microsoft.Synchronization
{
    /// <summary>An item or replica id. Serializable with primitive fields only, so that the replica id
    /// files written with BinaryFormatter pass the providers' binders.</summary>
    [Serializable]
    public class SyncId
    {
        private readonly byte[] rawId;
        private readonly bool isVariableLength;

        public SyncId(Guid id) : this(id.ToByteArray(), false) { }

        public SyncId(byte[] rawId, bool isVariableLength)
        {
            if (rawId == null) throw new ArgumentNullException(nameof(rawId));
            this.rawId = (byte[])rawId.Clone();
            this.isVariableLength = isVariableLength;
        }

        public byte[] RawId { get { return (byte[])rawId.Clone(); } }

        public Guid GetGuidId()
        {
            if (rawId.Length != 16) throw new InvalidOperationException("The id is not a Guid.");
            return new Guid(rawId);
        }

        internal string Hex { get { return string.Concat(rawId.Select(b => b.ToString("x2"))); } }

        internal static SyncId FromHex(string hex)
        {
            return new SyncId(Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray(), false);
        }

        public override bool Equals(object obj) { return obj is SyncId other && other.rawId.SequenceEqual(rawId); }

        public override int GetHashCode() { return Hex.GetHashCode(); }

        public override string ToString() { return rawId.Length == 16 ? new Guid(rawId).ToString("B") : Hex; }
    }

    public class SyncIdFormat
    {
        public bool IsVariableLength { get; set; }
        public ushort Length { get; set; }
    }

    public class SyncIdFormatGroup
    {
        public SyncIdFormat ItemIdFormat { get; } = new SyncIdFormat();
        public SyncIdFormat ReplicaIdFormat { get; } = new SyncIdFormat();
    }

    public class RecoverableErrorData
    {
        public RecoverableErrorData(Exception exception) { Exception = exception; }
        internal Exception Exception { get; }
    }

    /// <summary>Handed to MergeConstraintConflict; this stand-in passes null.</summary>
    public class ConflictVersionInformation
    {
        internal ConflictVersionInformation() { }
    }

    /// <summary>How a concurrency conflict is resolved. ResolveWithRemoteItem keeps the incoming
    /// (remote) item, as SourceWins does.</summary>
    public enum ConflictResolutionAction { SourceWins, Merge, ResolveWithRemoteItem }

    /// <summary>How a constraint conflict (an insert that meets an existing local item) is resolved.
    /// MergeWithLocalItem keeps the local item as it is and pairs the incoming item with it.</summary>
    public enum ConstraintConflictResolutionAction { SourceWins, Merge, MergeWithLocalItem }

    /// <summary>Upload: local to remote; Download: remote to local; the two-way values run both
    /// passes in the order of their names.</summary>
    public enum SyncDirectionOrder { Upload, Download, UploadAndDownload, DownloadAndUpload }

    public enum SyncProviderPosition { Local, Remote }

    public enum SessionProgressStage { DetectingChanges, ApplyingChanges }

    public enum FullEnumerationAction { FullEnumeration }

    public abstract class SyncProvider
    {
    }

    public class SyncOperationStatistics
    {
        public int UploadChangesTotal { get; internal set; }
        public int UploadChangesApplied { get; internal set; }
        public int UploadChangesFailed { get; internal set; }
        public int DownloadChangesTotal { get; internal set; }
        public int DownloadChangesApplied { get; internal set; }
        public int DownloadChangesFailed { get; internal set; }
    }

    public class ItemChange
    {
        internal ItemChange(SyncId itemId) { ItemId = itemId; }
        public SyncId ItemId { get; }
    }

    public class ItemConflictingEventArgs : EventArgs
    {
        internal ItemConflictingEventArgs(object sourceChangeData, object destinationChangeData)
        {
            SourceChangeData = sourceChangeData;
            DestinationChangeData = destinationChangeData;
        }
        public object SourceChangeData { get; }
        public object DestinationChangeData { get; }
        internal ConflictResolutionAction? Action { get; private set; }
        public void SetResolutionAction(ConflictResolutionAction action) { Action = action; }
    }

    public class ItemChangeSkippedEventArgs : EventArgs
    {
        internal ItemChangeSkippedEventArgs(SyncProviderPosition reportingProvider, SessionProgressStage stage, ItemChange itemChange)
        {
            ReportingProvider = reportingProvider;
            Stage = stage;
            ItemChange = itemChange;
        }
        public SyncProviderPosition ReportingProvider { get; }
        public SessionProgressStage Stage { get; }
        public ItemChange ItemChange { get; }
    }

    /// <summary>Declared for the code's handlers; this stand-in keeps every tombstone it has not been
    /// told to clean up and never needs a full enumeration, so it does not raise it.</summary>
    public class FullEnumerationNeededEventArgs : EventArgs
    {
        internal FullEnumerationNeededEventArgs() { }
        public FullEnumerationAction Action { get; set; }
    }

    public class SyncStagedProgressEventArgs : EventArgs
    {
        internal SyncStagedProgressEventArgs(SessionProgressStage stage, SyncProviderPosition reportingProvider, uint completedWork, uint totalWork)
        {
            Stage = stage;
            ReportingProvider = reportingProvider;
            CompletedWork = completedWork;
            TotalWork = totalWork;
        }
        public SessionProgressStage Stage { get; }
        public SyncProviderPosition ReportingProvider { get; }
        public uint CompletedWork { get; }
        public uint TotalWork { get; }
    }

    /// <summary>Events raised for a provider while it is the destination of a pass.</summary>
    public class SyncCallbacks
    {
        public event EventHandler<FullEnumerationNeededEventArgs> FullEnumerationNeeded;
        public event EventHandler<ItemChangeSkippedEventArgs> ItemChangeSkipped;
        public event EventHandler<ItemConflictingEventArgs> ItemConflicting;
        public event EventHandler<SyncStagedProgressEventArgs> ProgressChanged;

        internal void OnItemChangeSkipped(ItemChangeSkippedEventArgs e) { ItemChangeSkipped?.Invoke(this, e); }
        internal void OnItemConflicting(ItemConflictingEventArgs e) { ItemConflicting?.Invoke(this, e); }
        internal void OnProgressChanged(SyncStagedProgressEventArgs e) { ProgressChanged?.Invoke(this, e); }
    }
}
