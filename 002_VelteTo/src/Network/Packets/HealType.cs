/*
 * What healed an entity.
 */
namespace VelteTo.Network.Packets
{
    public enum HealType : byte
    {
        Food,
        Drink,
        Ritual,
    }
}
