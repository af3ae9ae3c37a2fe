/*
 * The character's skills, numbered from 0 as the skill guide and the skill icons index them.
 */
namespace VelteTo
{
    public enum Skill : byte
    {
        Cooking,
        Mining,
        Gearcrafting,
        Ritual,
    }
}
