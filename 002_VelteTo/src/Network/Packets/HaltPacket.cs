/*
 * Incoming packet naming one entity by its 64-bit network id. Deserialize reads just that id, and
 * Serialize writes nothing.
 */
namespace VelteTo.Network.Packets
{
    public class HaltPacket : NetworkPacket
    {
        public override byte PacketId => 13;

        public ulong NetEntId { get; set; }

        public override void Serialize(NetworkBufferWriter writer)
        {
        }

        public static HaltPacket Deserialize(NetworkBufferReader reader)
        {
            return new HaltPacket { NetEntId = reader.ReadUInt64() };
        }
    }
}
