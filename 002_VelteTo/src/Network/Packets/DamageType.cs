/*
 * The kind of damage dealt; None is plain damage.
 */
namespace VelteTo.Network.Packets
{
    public enum DamageType : byte
    {
        None,
        Poison,
    }
}
