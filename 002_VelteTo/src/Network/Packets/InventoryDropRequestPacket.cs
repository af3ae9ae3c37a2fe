/*
 * Builds a request with id 24 to drop Quantity units from inventory slot ItemIndex, written as one
 * byte then a UInt32.
 */
namespace VelteTo.Network.Packets;

public class InventoryDropRequestPacket : NetworkPacket
{
    public override byte PacketId => 24;
    
    public byte ItemIndex { get; set; }
    public uint Quantity { get; set; }
    
    public override void Serialize(NetworkBufferWriter writer)
    {
        writer.WriteUInt8(ItemIndex);
        writer.WriteUInt32(Quantity);
    }
}
