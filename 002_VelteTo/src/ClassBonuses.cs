/*
 * Holds a class's crafting, foraging and combat experience bonuses, which Deserialize fills from
 * three floats read from a network buffer.
 */
using VelteTo.Network;

namespace VelteTo
{
    public class ClassBonuses
    {
        public float CraftingExpBonus { get; set; }

        public float ForagingExpBonus { get; set; }

        public float CombatExpBonus { get; set; }

        public static ClassBonuses Deserialize(NetworkBufferReader reader)
        {
            var stats = new ClassBonuses();
            // These reads must stay in the order the message was written; swapping them would
            // assign each value to the wrong bonus.
            stats.CraftingExpBonus = reader.ReadFloat();
            stats.ForagingExpBonus = reader.ReadFloat();
            stats.CombatExpBonus = reader.ReadFloat();

            return stats;
        }
    }
}
