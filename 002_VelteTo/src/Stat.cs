/*
 * The character's stats.
 */
namespace VelteTo
{
    /// <summary>
    /// Byte-backed, numbered from Strength = 0 to Damage = 5.
    /// </summary>
    public enum Stat : byte
    {
        Strength,
        Stamina,
        Smarts,
        Speed,
        Armor,
        Damage,
    }
}
