/*
 * How the shopper ends a barter.
 */
namespace VelteTo.Network.Packets
{
    public enum BarterStatus : byte
    {
        Declined,
        Accepted,
    }
}
