/*
 * How a cooking attempt ended.
 */
namespace VelteTo.Network.Packets
{
    public enum CookingStatus : byte
    {
        Burnt,
        Success,
        Failed,
    }
}
