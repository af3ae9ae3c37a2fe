/*
 * Builds a request with id 94 for one quest, writing QuestId as an Int64.
 */
namespace VelteTo.Network.Packets;

public class QuestRequestPacket : NetworkPacket
{
    public override byte PacketId => 94;
    
    public long QuestId  {get;set;}

    public override void Serialize(NetworkBufferWriter writer)
    {
        writer.WriteInt64(QuestId);
    }
}
