/*
 * Bodiless packet with id 82. Deserialize reads nothing and returns a new instance, so receiving
 * the id is the whole message.
 */
namespace VelteTo.Network.Packets;

public class RitualClosePacket : NetworkPacket
{
    public override byte PacketId => 82;
    
    public override void Serialize(NetworkBufferWriter writer)
    {
    }

    public static RitualClosePacket Deserialize(NetworkBufferReader reader)
    {
        return new RitualClosePacket();
    }
}
