/*
 * Incoming experience update. Deserialize reads an entity id, a raw skill byte kept as a byte
 * rather than cast to Skill, and a 32-bit experience amount. Each value goes into a local in wire
 * order before the packet is built.
 */
namespace VelteTo.Network.Packets
{
    public class ExpPacket : NetworkPacket
    {
        public override byte PacketId => 15;

        public ulong EntId { get; set; }
        public byte Skill { get; set; }
        public uint Exp { get; set; }

        public override void Serialize(NetworkBufferWriter writer)
        {
        }

        public static ExpPacket Deserialize(NetworkBufferReader reader)
        {
            var id = reader.ReadUInt64();
            var skill = reader.ReadUInt8();
            var exp = reader.ReadUInt32();

            return new ExpPacket
            {
                EntId = id,
                Skill = skill,
                Exp = exp
            };
        }
    }
}
