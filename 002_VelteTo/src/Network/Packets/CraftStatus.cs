/*
 * How a crafting attempt ended.
 */
namespace VelteTo.Network.Packets
{
    public enum CraftStatus : byte
    {
        Success,
        Failed,
    }
}
