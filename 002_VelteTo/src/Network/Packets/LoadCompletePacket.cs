/*
 * Carries packet id 2 and a Status byte; Serialize writes no body.
 */
namespace VelteTo.Network.Packets;

public class LoadCompletePacket : NetworkPacket
{
    public override byte PacketId => 2;
    
    public byte Status { get; set; }

    public override void Serialize(NetworkBufferWriter writer)
    {
    }
}
