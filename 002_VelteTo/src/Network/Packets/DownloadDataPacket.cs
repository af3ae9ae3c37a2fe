/*
 * Incoming chunk of download bytes: a 64-bit length followed by that many single bytes. Each byte
 * is read by its own ReadUInt8 call and appended to the list, so a 1000-byte chunk takes 1000
 * calls.
 */
using System.Collections.Generic;

namespace VelteTo.Network.Packets
{
    public class DownloadDataPacket : NetworkPacket
    {
        public override byte PacketId => 62;

        public List<byte> Payload { get; set; }

        public override void Serialize(NetworkBufferWriter writer)
        {
        }

        public static DownloadDataPacket Deserialize(NetworkBufferReader reader)
        {
            List<byte> payload = new List<byte>();
            var payloadLen = reader.ReadUInt64();
            for (ulong i = 0; i < payloadLen; i++)
            {
                payload.Add(reader.ReadUInt8());
            }
            return new DownloadDataPacket
            {
                Payload = payload
            };
        }
    }
}
