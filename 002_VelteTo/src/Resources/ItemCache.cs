/*
 * Keeps a versioned map from item id to ItemResource and converts it to and from bincode bytes.
 * The layout is a u64 version, a u64 entry count, then an i64 key and the item's own fields for
 * each entry. Deserialize and Serialize must keep that order, together with ItemResource's own
 * methods. GetItem never returns null: an unknown id logs a warning and returns a shared
 * placeholder item.
 */
using System.Collections.Generic;

using VelteTo.Utility;
using Galrevia.World.Utility;
using UnityEngine;

namespace VelteTo.Resources {
    /// <summary>
    /// An item cache that contains a resource version, a map of IDs to item resources, and
    /// lets you access them in client-side code.
    /// </summary>
    public class ItemCache {
        /// <summary>
        /// The version of this item cache
        /// </summary>
        public ulong Version { get; set; }
        private Dictionary<long, ItemResource> _data;
        public IReadOnlyDictionary<long, ItemResource> Items => _data;

        /// <summary>
        /// Built once per cache with ItemType.Placeholder and empty attributes; this same instance
        /// is returned for every unknown id.
        /// </summary>
        private ItemResource _fallbackItem = new ItemResource(
            -1,
            "",
            "Unknown",
            "",
            ItemType.Placeholder,
            0,
            0,
            0,
            false,
            -1,
            new ItemResource.ItemAttributes()
        );

        /// <summary>
        /// The dictionary is kept by reference, so the caller's later changes to it show through
        /// Items.
        /// </summary>
        public ItemCache(ulong version, Dictionary<long, ItemResource> data) {
            this.Version = version;
            this._data = data;
        }

        /// <summary>
        /// Turn bincoded bytes into an item cache object
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static ItemCache Deserialize(byte[] bytes) {
            BincodeReader reader = new BincodeReader(bytes);

            // read version
            ulong resourceVersion = reader.ReadUInt64();

            // read item map
            ulong itemCount = reader.ReadUInt64();
            Dictionary<long, ItemResource> items = new();
            for (ulong i = 0; i < itemCount; i++) {
                // key used to look up this item in the dictionary
                long key = reader.ReadInt64();

                // item data
                ItemResource item = ItemResource.Deserialize(reader);

                // Add throws on a repeated key, so duplicate keys in the bytes stop the load.
                items.Add(key, item);
            }

            return new ItemCache(resourceVersion, items);
        }

        /// <summary>
        /// Turn this item cache object into bincoded bytes
        /// </summary>
        /// <param name="bytes"></param>
        public void Serialize(out List<byte> bytes) {
            // A fresh list is created on every call, and entries are written in dictionary
            // enumeration order.
            bytes = new List<byte>();
            BincodeWriter writer = new BincodeWriter(bytes);

            // write version
            writer.WriteUInt64(this.Version);

            // write item map
            writer.WriteUInt64((ulong)this._data.Count);

            foreach (KeyValuePair<long, ItemResource> kvp in this._data) {
                long key = kvp.Key;
                ItemResource item = kvp.Value;

                // key used to look up this item in the dictionary
                writer.WriteInt64(key);

                // item data
                item.Serialize(writer);
            }
        }

        /// <summary>
        /// Get an item corresponding to an ID.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ItemResource GetItem(long id) {
            if (!this._data.ContainsKey(id)) {
                Debug.LogWarning($"[ItemCache::GetItem] Unknown item id: {id}");
                // Callers get a usable item even for an unknown id, so a missing entry shows up
                // only in the log.
                return this._fallbackItem;
            }

            return this._data[id];
        }
    }
}
