/*
 * Decodes a level-up notice for one entity and one skill. Deserialize reads the entity id as
 * UInt64, the skill byte, then three UInt32 values: the level, ExperienceToCurrentLevel and
 * ExperienceToNextLevel. It reads them into locals before building the packet, and this read order
 * must match the sender byte for byte.
 */
namespace VelteTo.Network.Packets;

public class LvlUpPacket : NetworkPacket
{
    public override byte PacketId => 16;
    public ulong EntId { get; set; }
    public byte Skill { get; set; }
    public uint Level { get; set; }
    public uint ExperienceToCurrentLevel { get; set; }
    public uint ExperienceToNextLevel { get; set; }

    public override void Serialize(NetworkBufferWriter writer)
    {
    }

    public static LvlUpPacket Deserialize(NetworkBufferReader reader)
    {
        ulong entId = reader.ReadUInt64();
        byte skill = reader.ReadUInt8();
        uint lvl = reader.ReadUInt32();
        uint expAtL = reader.ReadUInt32();
        uint expAtLNext = reader.ReadUInt32();
        
        return new LvlUpPacket
        {
            EntId = entId,
            Skill = skill,
            Level = lvl,
            ExperienceToCurrentLevel = expAtL,
            ExperienceToNextLevel = expAtLNext
        };
    }
}
