/*
 * What the client reports of a download.
 */
namespace VelteTo.Network.Packets
{
    public enum DownloadStatus : byte
    {
        Accepted,
        Completed,
    }
}
