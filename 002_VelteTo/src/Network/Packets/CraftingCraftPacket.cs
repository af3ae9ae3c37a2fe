/*
 * Incoming result of a craft attempt: one byte cast to CraftStatus, which the cast accepts even if
 * no enum member has that value.
 */
namespace VelteTo.Network.Packets
{
    public class CraftingCraftPacket : NetworkPacket
    {
        public override byte PacketId => 77;

        public CraftStatus Status { get; set; }

        public override void Serialize(NetworkBufferWriter writer)
        {
        }

        public static CraftingCraftPacket Deserialize(NetworkBufferReader reader)
        {
            return new CraftingCraftPacket
            {
                Status = (CraftStatus)reader.ReadUInt8(),
            };
        }
    }
}
