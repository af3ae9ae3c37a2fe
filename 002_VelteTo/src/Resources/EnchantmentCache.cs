/*
 * Keeps a versioned map from enchantment id to EnchantmentResource and converts it to and from
 * bincode bytes. The byte layout is a u64 version, a u64 entry count, then for each entry an i64
 * key followed by the resource's own fields. Deserialize, Serialize and EnchantmentResource's
 * methods must therefore keep the same order. GetEnchantment returns null, with a warning, for an
 * unknown id.
 */
using System.Collections.Generic;

using Galrevia.World.Utility;
using UnityEngine;

namespace VelteTo.Resources {
    /// <summary>
    /// An enchantment cache that contains a resource version, a map of IDs to enchantment resources, and
    /// lets you access them in a client-side code.
    /// </summary>
    public class EnchantmentCache {
        /// <summary>
        /// The version of this enchantment cache
        /// </summary>
        public ulong Version { get; set; }

        private Dictionary<long, EnchantmentResource> _data;
        public IReadOnlyDictionary<long, EnchantmentResource> Enchantments => _data;

        /// <summary>
        /// The dictionary is stored as given, not copied, so the caller's later changes to it show
        /// through Enchantments.
        /// </summary>
        public EnchantmentCache(ulong version, Dictionary<long, EnchantmentResource> data) {
            this.Version = version;
            this._data = data;
        }

        /// <summary>
        /// Turn bincoded bytes into a enchantment cache object
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static EnchantmentCache Deserialize(byte[] bytes) {
            BincodeReader reader = new BincodeReader(bytes);

            // read version
            ulong resourceVersion = reader.ReadUInt64();

            // read enchantment map
            ulong enchantmentCount = reader.ReadUInt64();
            Dictionary<long, EnchantmentResource> enchantments = new();
            for (ulong i = 0; i < enchantmentCount; i++) {
                // key used to look up this enchantment in the dictionary
                long key = reader.ReadInt64();

                // enchantment data
                EnchantmentResource resource = EnchantmentResource.Deserialize(reader);

                // Add throws on a repeated key, so bytes with duplicate keys fail to load; the key
                // is never compared with the resource's own Id.
                enchantments.Add(key, resource);
            }

            return new EnchantmentCache(resourceVersion, enchantments);
        }

        /// <summary>
        /// Turn this enchantment cache object into bincoded bytes
        /// </summary>
        /// <param name="bytes"></param>
        public void Serialize(out List<byte> bytes) {
            // A new list is created on every call, and entries are written in the dictionary's
            // enumeration order.
            bytes = new List<byte>();
            BincodeWriter writer = new BincodeWriter(bytes);

            // write version
            writer.WriteUInt64(this.Version);

            // write enchantment map
            writer.WriteUInt64((ulong)this._data.Count);

            foreach (KeyValuePair<long, EnchantmentResource> kvp in this._data) {
                long key = kvp.Key;
                EnchantmentResource resource = kvp.Value;

                // key used to look up this enchantment in the dictionary
                writer.WriteInt64(key);

                // enchantment data
                resource.Serialize(writer);
            }
        }

        /// <summary>
        /// Get an enchantment corresponding to an ID.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public EnchantmentResource GetEnchantment(long id) {
            // Unlike ItemCache, a missing id gives null, so callers must check the result before
            // using it.
            if (!this._data.ContainsKey(id)) {
                Debug.LogWarning($"[EnchantmentCache::GetEnchantment] Unknown enchantment id: {id}");
                return null;
            }

            return this._data[id];
        }
    }
}
