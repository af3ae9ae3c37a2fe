/*
 * Decodes an unequip notice whose body is one equipment slot byte. It uses id 26, the same id as
 * InventoryUnequipRequestPacket, which writes instead of reads.
 */
namespace VelteTo.Network.Packets;

public class InventoryUnequipPacket : NetworkPacket
{
    public override byte PacketId => 26;
    public byte EquipmentSlot { get; set; }
    public override void Serialize(NetworkBufferWriter writer)
    {
    }

    public static InventoryUnequipPacket Deserialize(NetworkBufferReader reader) => new InventoryUnequipPacket
    {
        EquipmentSlot = reader.ReadUInt8()
    };
}
