/*
 * Builds a combine request with id 72 as four single bytes in the declared order: source slot,
 * target slot type, target inventory slot, target equipment slot. All four are always written, so
 * the body is a fixed four bytes.
 */
namespace VelteTo.Network.Packets;

public class InventoryItemCombineRequestPacket : NetworkPacket
{
    public override byte PacketId => 72;

    public byte SourceItemSlot {get;set;}
    public byte TargetItemSlotType {get;set;}
    public byte TargetItemInventorySlot {get;set;}
    public byte TargetItemEquipmentSlot {get;set;}

    public override void Serialize(NetworkBufferWriter writer)
    {
        writer.WriteUInt8(SourceItemSlot);
        writer.WriteUInt8(TargetItemSlotType);
        writer.WriteUInt8(TargetItemInventorySlot);
        writer.WriteUInt8(TargetItemEquipmentSlot);
    }
}
