/*
 * Carries no body: id 89 alone is the message, and Deserialize reads no bytes.
 */
namespace VelteTo.Network.Packets;

public class MapOpenPacket : NetworkPacket
{
    public override byte PacketId => 89;

    public override void Serialize(NetworkBufferWriter writer)
    {
    }

    public static MapOpenPacket Deserialize(NetworkBufferReader reader)
    {
        return new MapOpenPacket();
    }
}
