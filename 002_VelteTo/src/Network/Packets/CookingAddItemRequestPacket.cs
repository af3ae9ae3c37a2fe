/*
 * Asks to place a bag item into a cooking slot. Serialize writes the slot type, the destination,
 * then the source bag slot, which is the reverse of the source-then-destination order that
 * CookingAddItemPacket reads.
 */
namespace VelteTo.Network.Packets
{
    public class CookingAddItemRequestPacket : NetworkPacket
    {
        public override byte PacketId => 33;

        public CookingSlotType CookingSlotType { get; set; }
        public byte DestSlot { get; set; }
        public byte SrcBagSlot { get; set; }

        public override void Serialize(NetworkBufferWriter writer)
        {
            writer.WriteUInt8((byte)CookingSlotType);
            writer.WriteUInt8(DestSlot);
            writer.WriteUInt8(SrcBagSlot);
        }
    }
}
