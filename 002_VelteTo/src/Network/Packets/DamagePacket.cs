/*
 * Incoming damage event. Deserialize reads the damaged entity's 64-bit network id, a 32-bit
 * amount, then a byte cast to DamageType, following the initializer's top-to-bottom order.
 * Serialize writes nothing.
 */
namespace VelteTo.Network.Packets
{
    public class DamagePacket : NetworkPacket
    {
        public override byte PacketId => 91;

        public ulong EntNetId { get; set; }
        public uint Amount { get; set; }
        public DamageType DamageType { get; set; }

        public override void Serialize(NetworkBufferWriter writer)
        {
        }

        public static DamagePacket Deserialize(NetworkBufferReader reader)
        {
            return new DamagePacket()
            {
                EntNetId = reader.ReadUInt64(),
                Amount = reader.ReadUInt32(),
                DamageType = (DamageType)reader.ReadUInt8()
            };
        }
    }
}
