/*
 * Decodes all skill entries, id 17: a UInt64 count followed by that many records. Each record is a
 * skill byte and four UInt32 values, read on the wire as level, experience, experience until level
 * and experience to next level.
 */
using System.Collections.Generic;

namespace VelteTo.Network.Packets;

public class SkillsPacket : NetworkPacket
{
    public override byte PacketId => 17;
    public List<(Skill, uint, uint, uint, uint)> Skills { get; set; }

    public override void Serialize(NetworkBufferWriter writer)
    {
    }

    public static SkillsPacket Deserialize(NetworkBufferReader reader)
    {
        // A count of zero gives an empty Skills list.
        ulong len = reader.ReadUInt64();
        
        List<(Skill, uint, uint, uint, uint)> skills = new List<(Skill, uint, uint, uint, uint)>();

        for (ulong i = 0; i < len; i++)
        {
            Skill skill = (Skill)reader.ReadUInt8();
            uint lvl = reader.ReadUInt32();
            uint exp = reader.ReadUInt32();
            uint xpUntilLvl = reader.ReadUInt32();
            uint xpToNextLvl = reader.ReadUInt32();
            
            skills.Add((skill, exp, lvl, xpUntilLvl, xpToNextLvl));
        }
        
        return new SkillsPacket
        {
            Skills = skills,
        };
    }
}
