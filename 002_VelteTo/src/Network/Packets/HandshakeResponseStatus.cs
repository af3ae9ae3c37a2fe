/*
 * The server's answer to the handshake.
 */
namespace VelteTo.Network.Packets
{
    public enum HandshakeResponseStatus : byte
    {
        Rejected,
        AcceptedNeedsDownload,
        AcceptedResourcesOk,
    }
}
