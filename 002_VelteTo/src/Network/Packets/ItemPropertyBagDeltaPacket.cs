/*
 * Decodes one changed value in an item's property bag, addressed either to an inventory slot or to
 * an equipment slot. Deserialize reads a UInt32 slot selector, a one-byte slot, the value name,
 * then a UInt32 type tag and a value of that type. Exactly one of the two slot properties ends up
 * set, and at most one of the three value properties.
 */
namespace VelteTo.Network.Packets;

public class ItemPropertyBagDeltaPacket : NetworkPacket
{
    public override byte PacketId => 92;
    
    public byte? InventorySlot { get; set; }
    public ItemSlot? EquipmentSlot { get; set; }
    public string ValueName { get; set; }
    public ushort? U16Value { get; set; }
    public string StringValue { get; set; }
    public long? I64Value { get; set; }
    public override void Serialize(NetworkBufferWriter writer)
    {
    }

    public static ItemPropertyBagDeltaPacket Deserialize(NetworkBufferReader reader)
    {
        uint slotFlag = reader.ReadUInt32();

        byte? inventorySlot = null;
        ItemSlot? equipmentSlot = null;
        
        // Only a selector of zero picks the equipment slot. Any other value, such as 1 or 7, reads
        // the byte as an inventory slot.
        if (slotFlag == 0)
        {
            equipmentSlot = (ItemSlot)reader.ReadUInt8();
        }
        else
        {
            inventorySlot = reader.ReadUInt8();
        }

        string valueName = reader.ReadString();
        
        uint flag = reader.ReadUInt32();

        ushort? u16Val = null;
        string strVal = null;
        long? i64Val = null;
        
        // Tag 0 reads a UInt16, tag 1 a string and tag 2 an Int64. Any other tag reads no value
        // bytes and leaves all three values null.
        if (flag == 0)
        {
            u16Val = reader.ReadUInt16();
        } else if (flag == 1)
        {
            strVal = reader.ReadString();
        } else if (flag == 2)
        {
            i64Val = reader.ReadInt64();
        }

        return new ItemPropertyBagDeltaPacket
        {
            InventorySlot = inventorySlot, 
            EquipmentSlot = equipmentSlot, 
            ValueName = valueName, 
            U16Value = u16Val, 
            StringValue = strVal, 
            I64Value = i64Val
        };
    }
    
}
