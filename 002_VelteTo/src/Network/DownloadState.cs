/*
 * Where the client is with the server's resource downloads.
 */
namespace VelteTo.Network
{
    public enum DownloadState
    {
        DownloadComplete,
        WaitingForInfo,
        Downloading,
        NotDownloading,
    }
}
