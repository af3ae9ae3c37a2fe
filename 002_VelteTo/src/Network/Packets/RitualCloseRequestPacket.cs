/*
 * Close request with id 81, sent with an empty body.
 */
namespace VelteTo.Network.Packets;

public class RitualCloseRequestPacket : NetworkPacket
{
    public override byte PacketId => 81;

    public override void Serialize(NetworkBufferWriter writer)
    {
        
    }
}
