// Stand-in for Microsoft Sync Framework 2.1 (assembly Microsoft.Synchronization), written for this
// project because the framework is not served and runs on Windows only. It holds only the members
// that the project's code calls or overrides; the behaviour is worked out from those callers.
// This file: the metadata store (Microsoft.Synchronization.MetadataStorage), kept as an XML file
// (DataContractSerializer) at the path the provider gives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace Microsoft.Synchronization.MetadataStorage
{
    public abstract class MetadataStore : IDisposable
    {
        internal MetadataStore() { }

        /// <summary>The file is read when the store is opened and written by the session that used it,
        /// so nothing stays open.</summary>
        public void Dispose() { }
    }

    /// <summary>A replica's metadata: its item ids, each item's key and version fields, tombstones,
    /// which replica changes each item holds, and the last enumeration anchor.</summary>
    public class SqlMetadataStore : MetadataStore
    {
        private static readonly DataContractSerializer Serializer = new DataContractSerializer(typeof(StoreData));
        private readonly string _path;

        private SqlMetadataStore(string path, StoreData data)
        {
            _path = path;
            Data = data;
            if (Data.Items == null) Data.Items = new List<ItemRecord>();
        }

        internal StoreData Data { get; }

        public static SqlMetadataStore CreateStore(string filename)
        {
            var store = new SqlMetadataStore(filename, new StoreData());
            store.Save();
            return store;
        }

        public static SqlMetadataStore OpenStore(string filename)
        {
            using (var stream = File.OpenRead(filename))
                return new SqlMetadataStore(filename, (StoreData)Serializer.ReadObject(stream));
        }

        internal void Save()
        {
            using (var writer = XmlWriter.Create(_path, new XmlWriterSettings { Indent = true }))
                Serializer.WriteObject(writer, Data);
        }

        internal void CleanupDeletedItems(DateTime deletedBeforeUtc)
        {
            Data.Items.RemoveAll(i => i.Deleted && i.DeletedAt < deletedBeforeUtc);
            Save();
        }
    }

    [DataContract(Name = "MetadataStore", Namespace = "")]
    internal sealed class StoreData
    {
        /// <summary>This replica's change counter: each change it makes gets the next value.</summary>
        [DataMember(Order = 0)] internal ulong Tick;
        [DataMember(Order = 1)] internal byte[] Anchor;
        [DataMember(Order = 2)] internal List<ItemRecord> Items;
    }

    [DataContract(Name = "Item", Namespace = "")]
    internal sealed class ItemRecord
    {
        /// <summary>The SyncId, in hexadecimal.</summary>
        [DataMember(Order = 0)] internal string Id;
        [DataMember(Order = 1)] internal bool Deleted;
        [DataMember(Order = 2)] internal DateTime DeletedAt;
        /// <summary>The key and version fields, as this replica's provider gave them.</summary>
        [DataMember(Order = 3)] internal List<FieldRecord> Fields;
        /// <summary>Per replica id (hexadecimal), the last change of that replica this item holds.</summary>
        [DataMember(Order = 4)] internal Dictionary<string, ulong> Versions;
    }

    [DataContract(Name = "Field", Namespace = "")]
    internal sealed class FieldRecord
    {
        [DataMember(Order = 0)] internal uint Id;
        [DataMember(Order = 1)] internal string Type;
        /// <summary>Invariant text of the value, Base64 for byte arrays, absent for null.</summary>
        [DataMember(Order = 2)] internal string Value;
    }
}
