/*
 * Decodes the guide for one skill, id 41. It reads a skill byte cast to Skill, the guide content
 * string, then Level and Experience as UInt32 values, in that order.
 */
namespace VelteTo.Network.Packets;

public class SkillGuideOpenPacket : NetworkPacket
{
    public override byte PacketId => 41;

    public Skill Skill  {get;set;}
    public string Content  {get;set;}

    public uint Level  {get;set;}
    public uint Experience  {get;set;}


    public override void Serialize(NetworkBufferWriter writer)
    {
    }

    public static SkillGuideOpenPacket Deserialize(NetworkBufferReader reader)
    {
        return new SkillGuideOpenPacket
        {
            Skill = (Skill)reader.ReadUInt8(),
            Content = reader.ReadString(),
            Level = reader.ReadUInt32(),
            Experience = reader.ReadUInt32()
        };
    }
}
