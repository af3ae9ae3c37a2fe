/*
 * Builds a guide request with id 40, sending the Skill narrowed to one byte.
 */
namespace VelteTo.Network.Packets;

public class SkillGuideOpenRequestPacket : NetworkPacket
{
    public override byte PacketId => 40;
    
    public Skill Skill  {get;set;}

    public override void Serialize(NetworkBufferWriter writer)
    {
        writer.WriteUInt8((byte)Skill);
    }
}
