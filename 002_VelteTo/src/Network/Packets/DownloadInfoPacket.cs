/*
 * Incoming download announcement. Deserialize reads a byte cast to ClientDownloadType, then the
 * total size in bytes as a 64-bit value, in that order. Serialize writes nothing.
 */
namespace VelteTo.Network.Packets
{
    public class DownloadInfoPacket : NetworkPacket
    {
        public override byte PacketId => 61;

        public ClientDownloadType DownloadType { get; set; }
        public ulong DownloadSizeBytes { get; set; }

        public override void Serialize(NetworkBufferWriter writer)
        {
        }

        public static DownloadInfoPacket Deserialize(NetworkBufferReader reader)
        {
            return new DownloadInfoPacket
            {
                DownloadType = (ClientDownloadType)reader.ReadUInt8(),
                DownloadSizeBytes = reader.ReadUInt64()
            };
        }
    }
}
