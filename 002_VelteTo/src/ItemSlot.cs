/*
 * The equipment slots.
 */
namespace VelteTo
{
    /// <summary>
    /// Byte-backed; MainHand is 0 and Legs is 4, in declaration order.
    /// </summary>
    public enum ItemSlot : byte
    {
        MainHand,
        OffHand,
        Head,
        Torso,
        Legs,
    }
}
