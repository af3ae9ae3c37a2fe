/*
 * The client's connection to the server.
 */
namespace VelteTo.Network
{
    public enum ConnectionState
    {
        NotConnected,
        Connecting,
        LoggingIn,
        AcceptedDownloading,
        Accepted,
        LoggedIn,
        AcceptedDownloadingDone,
        Rejected,
    }
}
