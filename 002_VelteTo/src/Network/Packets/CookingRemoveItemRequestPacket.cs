/*
 * Asks to empty one cooking slot, sent as the slot type byte then the slot index. No destination
 * bag slot is sent.
 */
namespace VelteTo.Network.Packets
{
    public class CookingRemoveItemRequestPacket : NetworkPacket
    {
        public override byte PacketId => 34;

        public CookingSlotType CookingSlotType { get; set; }
        public byte Slot { get; set; }


        public override void Serialize(NetworkBufferWriter writer)
        {
            writer.WriteUInt8((byte)CookingSlotType);
            writer.WriteUInt8(Slot);
        }
    }
}
