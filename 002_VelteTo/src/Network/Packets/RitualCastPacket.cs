/*
 * Decodes packet id 84, whose body is a single Status byte; the matching RitualCastRequestPacket
 * uses id 83. Serialize writes nothing.
 */
namespace VelteTo.Network.Packets;

public class RitualCastPacket : NetworkPacket
{
    public override byte PacketId => 84;
    
    public byte Status {get;set;}

    public override void Serialize(NetworkBufferWriter writer)
    {
    }

    public static RitualCastPacket Deserialize(NetworkBufferReader reader)
    {
        return new RitualCastPacket
        {
            Status = reader.ReadUInt8()
        };
    }
}
