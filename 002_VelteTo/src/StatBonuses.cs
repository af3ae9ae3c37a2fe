/*
 * Holds a character's base hp, its hit, dodge and block chances and its skill success multiplier,
 * all filled from a network message by Deserialize.
 */
using VelteTo.Network;

namespace VelteTo {
    public class StatBonuses {
        // base hp
        public uint BaseHp { get; set; }

        // probabilites out of 1.0
        public float BaseHitChance { get; set; }
        public float BaseDodgeChance { get; set; }
        public float BaseBlockChance { get; set; }

        // percentage of extra success for practioning skills bonus (1.0 is no bonus, 1.1 is a 10% increase)
        public float SkillSuccessBonus { get; set; }

        /// <summary>
        /// Deserialize the network reader into a new stat bonuses object
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        public static StatBonuses Deserialize(NetworkBufferReader reader) {
            // Fields are read in a fixed order: one uint32 for BaseHp, then four floats for hit,
            // dodge, block and skill bonus. The sender must write them in the same order, because
            // swapping two reads would silently assign each value to the wrong stat.
            return new StatBonuses {
                BaseHp = reader.ReadUInt32(),
                BaseHitChance = reader.ReadFloat(),
                BaseDodgeChance = reader.ReadFloat(),
                BaseBlockChance = reader.ReadFloat(),
                SkillSuccessBonus = reader.ReadFloat()
            };
        }
    }
}
