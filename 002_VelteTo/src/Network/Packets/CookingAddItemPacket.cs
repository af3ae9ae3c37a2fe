/*
 * Incoming confirmation of an item placed into a cooking slot. It reads the slot type, source bag
 * slot, destination slot and ingredient slot count as bytes, then a 32-bit maximum cook quantity.
 * CookingRemoveItemPacket has the same five-field layout.
 */
namespace VelteTo.Network.Packets
{
    public class CookingAddItemPacket : NetworkPacket
    {
        public override byte PacketId => 35;

        public CookingSlotType CookingSlotType { get; set; }
        public byte SrcBagSlot { get; set; }
        public byte DestSlot { get; set; }
        public byte IngredientSlots { get; set; }
        public uint MaxCookQuantity { get; set; }

        public override void Serialize(NetworkBufferWriter writer)
        {
        }

        public static CookingAddItemPacket Deserialize(NetworkBufferReader reader)
        {
            return new CookingAddItemPacket
            {
                CookingSlotType = (CookingSlotType)reader.ReadUInt8(),
                SrcBagSlot = reader.ReadUInt8(),
                DestSlot = reader.ReadUInt8(),
                IngredientSlots = reader.ReadUInt8(),
                MaxCookQuantity = reader.ReadUInt32(),
            };
        }
    }
}
