/*
 * Builds a use request with id 25 for the item in one inventory slot, sent as a single byte.
 */
namespace VelteTo.Network.Packets;

public class InventoryUseRequestPacket : NetworkPacket
{
    public override byte PacketId => 25;
    
    public byte ItemIndex { get; set; }
    
    public override void Serialize(NetworkBufferWriter writer)
    {
        writer.WriteUInt8(ItemIndex);
    }
}
