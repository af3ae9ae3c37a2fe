/*
 * Incoming end-of-download marker with no body. Deserialize reads nothing and returns a new
 * instance.
 */
using System.Collections.Generic;

namespace VelteTo.Network.Packets
{
    public class DownloadDonePacket : NetworkPacket
    {
        public override byte PacketId => 64;

        public List<byte> Payload { get; set; }

        public override void Serialize(NetworkBufferWriter writer)
        {
        }

        public static DownloadDonePacket Deserialize(NetworkBufferReader reader)
        {
            return new DownloadDonePacket();
        }
    }
}
