/*
 * Decodes the full stat sheet, id 18, in four consecutive parts. These are a counted list of
 * stat/value pairs, the stat bonuses, the class bonuses and a counted list of spell effects. The
 * two bonus blocks are read by their own Deserialize methods between the lists. They must consume
 * exactly their own bytes for the spell effect count that follows to line up.
 */
using System.Collections.Generic;

namespace VelteTo.Network.Packets;

public class StatsPacket : NetworkPacket
{
    public override byte PacketId => 18;
    public List<(Stat, uint)> Stats { get; set; }
    public StatBonuses Bonuses { get; set; }
    public ClassBonuses ClassBonuses { get; set; }

    public List<(long, string, string, long, uint, uint, bool)> SpellEffects {get;set;}

    public override void Serialize(NetworkBufferWriter writer)
    {
    }

    public static StatsPacket Deserialize(NetworkBufferReader reader)
    {
        ulong len = reader.ReadUInt64();
        
        List<(Stat, uint)> stats = new List<(Stat, uint)>();

        for (ulong i = 0; i < len; i++)
        {
            Stat stat = (Stat)reader.ReadUInt8();
            uint value = reader.ReadUInt32();
            
            stats.Add((stat, value));
        }

        StatBonuses bonuses = StatBonuses.Deserialize(reader);
        ClassBonuses cBonuses = ClassBonuses.Deserialize(reader);

        ulong numSpellEffects = reader.ReadUInt64();
        List<(long, string, string, long, uint, uint, bool)> spellEffectsData = new List<(long, string, string, long, uint, uint, bool)>();
        // Each spell effect has seven fields in a fixed order: resource id, name, description,
        // icon resource id, duration, level requirement and a buff flag read as a bool.
        for (ulong i = 0; i < numSpellEffects; i++)
        {
            long ResId = reader.ReadInt64();
            string name = reader.ReadString();
            string desc = reader.ReadString();
            long ResIconId = reader.ReadInt64();
            uint duration = reader.ReadUInt32();
            uint lvlReq = reader.ReadUInt32();
            bool isBuff = reader.ReadBool();
            spellEffectsData.Add((ResId, name, desc, ResIconId, duration, lvlReq, isBuff));
        }
        
        return new StatsPacket
        {
            Stats = stats,
            Bonuses = bonuses,
            ClassBonuses = cBonuses,
            SpellEffects = spellEffectsData
        };
    }
}
