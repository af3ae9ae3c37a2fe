/*
 * Builds an unequip request with id 26 whose whole body is the single EquipmentSlot byte.
 */
namespace VelteTo.Network.Packets;

public class InventoryUnequipRequestPacket : NetworkPacket
{
    public override byte PacketId => 26;
    
    public byte EquipmentSlot { get; set; }
    
    public override void Serialize(NetworkBufferWriter writer)
    {
        writer.WriteUInt8(EquipmentSlot);
    }
}
