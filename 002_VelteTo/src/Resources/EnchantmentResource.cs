/*
 * Holds one enchantment's id, name and effect id, and reads or writes them as bincode in the order
 * i64 id, string name, i64 effect id.
 */
using VelteTo.Utility;
using Galrevia.World.Utility;
using UnityEngine;

namespace VelteTo.Resources {
    public class EnchantmentResource {
        public long Id { get; set; }
        public string Name { get; set; }
        public long EffectId { get; set; }

        public EnchantmentResource(long id, string name, long effectId) {
            this.Id = id;
            this.Name = name;
            this.EffectId = effectId;
        }

        /// <summary>
        /// Deserialize the reader into a new enchantment resource
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        public static EnchantmentResource Deserialize(BincodeReader reader) {
            // The read order mirrors Serialize; reading a field out of order would misalign every
            // value after it in the enclosing cache bytes.
            long id = reader.ReadInt64();
            string name = reader.ReadString();
            long effectId = reader.ReadInt64();

            return new EnchantmentResource(id, name, effectId);
        }

        /// <summary>
        /// Serialize this enchantment into the writer
        /// </summary>
        /// <param name="writer"></param>
        public void Serialize(BincodeWriter writer) {
            writer.WriteInt64(Id);
            writer.WriteString(Name);
            writer.WriteInt64(EffectId);
        }
    }
}
