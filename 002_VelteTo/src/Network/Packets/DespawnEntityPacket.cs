/*
 * Incoming packet naming one entity to remove by its 64-bit network id. Deserialize reads only
 * that id.
 */
namespace VelteTo.Network.Packets
{
    public class DespawnEntityPacket : NetworkPacket
    {
        public override byte PacketId => 9;

        public ulong EntNetId { get; set; }

        public override void Serialize(NetworkBufferWriter writer)
        {
        }

        public static DespawnEntityPacket Deserialize(NetworkBufferReader reader)
        {
            return new DespawnEntityPacket
            {
                EntNetId = reader.ReadUInt64()
            };
        }
    }
}
