/*
 * Reports the client's download status to the server as the DownloadStatus value narrowed to one
 * byte.
 */
namespace VelteTo.Network.Packets
{
    public class DownloadUpdateStatusRequestPacket : NetworkPacket
    {
        public override byte PacketId => 63;

        public DownloadStatus Status { get; set; }

        public override void Serialize(NetworkBufferWriter writer)
        {
            writer.WriteUInt8((byte)Status);
        }
    }
}
