/*
 * Incoming confirmation that an item left a cooking slot. It reads the same five fields, in the
 * same order, as CookingAddItemPacket: slot type, source, destination, ingredient slot count and
 * maximum cook quantity. Here the source is the cooking slot and the destination is a bag slot.
 */
namespace VelteTo.Network.Packets
{
    public class CookingRemoveItemPacket : NetworkPacket
    {
        public override byte PacketId => 36;

        public CookingSlotType CookingSlotType { get; set; }
        public byte SrcSlot { get; set; }
        public byte DestBagSlot { get; set; }
        public byte IngredientSlots { get; set; }
        public uint MaxCookQuantity { get; set; }

        public override void Serialize(NetworkBufferWriter writer)
        {
        }

        public static CookingRemoveItemPacket Deserialize(NetworkBufferReader reader)
        {
            return new CookingRemoveItemPacket
            {
                CookingSlotType = (CookingSlotType)reader.ReadUInt8(),
                SrcSlot = reader.ReadUInt8(),
                DestBagSlot = reader.ReadUInt8(),
                IngredientSlots = reader.ReadUInt8(),
                MaxCookQuantity = reader.ReadUInt32(),
            };
        }
    }
}
