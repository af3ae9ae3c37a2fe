/*
 * Builds the request to move a quantity of items out of one slot of a barter area; Serialize
 * writes the area byte, the slot byte, then the 32-bit quantity, in that order.
 */
namespace VelteTo.Network.Packets
{
    public class BarterMoveItemRequestPacket : NetworkPacket
    {
        public override byte PacketId => 46;

        public byte BarterArea { get; set; }
        public byte SrcSlot { get; set; }
        public uint Quantity { get; set; }

        public override void Serialize(NetworkBufferWriter writer)
        {
            writer.WriteUInt8(BarterArea);
            writer.WriteUInt8(SrcSlot);
            writer.WriteUInt32(Quantity);
        }
    }
}
