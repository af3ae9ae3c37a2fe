/*
 * The resources the server sends for the client to cache.
 */
namespace VelteTo.Network.Packets
{
    public enum ClientDownloadType : byte
    {
        World,
        ItemCache,
        Enchantments,
    }
}
