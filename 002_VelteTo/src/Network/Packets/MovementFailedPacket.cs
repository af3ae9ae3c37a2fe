/*
 * Bodiless notice with id 85. Deserialize consumes no bytes and returns a new empty instance, so
 * the id alone carries the message.
 */
namespace VelteTo.Network.Packets;

public class MovementFailedPacket : NetworkPacket
{
    public override byte PacketId => 85;
    
    public override void Serialize(NetworkBufferWriter writer)
    {
    }

    public static MovementFailedPacket Deserialize(NetworkBufferReader reader)
    {
        return new MovementFailedPacket();
    }
}
