/*
 * Incoming notice naming one combat target by its 64-bit network entity id. Serialize writes
 * nothing.
 */
namespace VelteTo.Network.Packets
{
    public class CombatStartPacket : NetworkPacket
    {
        public override byte PacketId => 56;

        public ulong TgtEntNetId { get; set; }

        public override void Serialize(NetworkBufferWriter writer)
        {
        }

        public static CombatStartPacket Deserialize(NetworkBufferReader reader)
        {
            return new CombatStartPacket
            {
                TgtEntNetId = reader.ReadUInt64()
            };
        }
    }
}
