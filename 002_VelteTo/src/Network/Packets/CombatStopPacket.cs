/*
 * Has the same layout as CombatStartPacket, a single 64-bit target network entity id, but uses id
 * 57 instead of 56.
 */
namespace VelteTo.Network.Packets
{
    public class CombatStopPacket : NetworkPacket
    {
        public override byte PacketId => 57;

        public ulong TgtEntNetId { get; set; }

        public override void Serialize(NetworkBufferWriter writer)
        {
        }

        public static CombatStopPacket Deserialize(NetworkBufferReader reader)
        {
            return new CombatStopPacket
            {
                TgtEntNetId = reader.ReadUInt64(),
            };
        }
    }
}
