/*
 * Builds a request with id 88 that names one inventory slot, sent as a single byte.
 */
namespace VelteTo.Network.Packets;

public class InventoryItemReadRequestPacket : NetworkPacket
{
    public override byte PacketId => 88;

    public byte Slot {get;set;}

    public override void Serialize(NetworkBufferWriter writer)
    {
        writer.WriteUInt8(Slot);
    }
}
