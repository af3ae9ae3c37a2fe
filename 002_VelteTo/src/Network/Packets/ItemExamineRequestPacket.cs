/*
 * Builds an examine request with id 22 that carries an item resource id written as Int64.
 */
namespace VelteTo.Network.Packets;

public class ItemExamineRequestPacket : NetworkPacket
{
    public override byte PacketId => 22;
    public long ItemResId { get; set; }

    public override void Serialize(NetworkBufferWriter writer)
    {
        writer.WriteInt64(ItemResId);
    }
}
