/*
 * Builds a request with id 86 to move an item between slots, written as the source slot byte and
 * then the target slot byte.
 */
namespace VelteTo.Network.Packets;

public class InventoryItemMoveRequestPacket : NetworkPacket
{
    public override byte PacketId => 86;

    public byte SourceItemSlot { get; set; }
    public byte TargetItemSlot { get; set; }

    public override void Serialize(NetworkBufferWriter writer)
    {
        writer.WriteUInt8(SourceItemSlot);
        writer.WriteUInt8(TargetItemSlot);
    }
}
