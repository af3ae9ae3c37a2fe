/*
 * What the player can do with an entity, numbered from 0 as the interaction icons index them.
 */
namespace VelteTo
{
    public enum InteractionType : byte
    {
        Attack,
        CookOn,
        Examine,
        TalkTo,
        WalkTo,
        PickUp,
        Barter,
        Forage,
        Fish,
        AccessVault,
        Craft,
        PerformRitual,
        Mine,
        SmeltAt,
        Open,
    }
}
