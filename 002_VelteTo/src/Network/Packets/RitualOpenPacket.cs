/*
 * Decodes the ritual list for one station, id 80, into ClientRitualRecipe objects. Deserialize
 * reads the station's entity id and a UInt64 recipe count. For each recipe it then reads the id,
 * name, description and icon id, two separately counted lists (input resource ids, then input
 * quantities) and finally the required skill level. Every field is read strictly in this nested
 * order, so any change on the sending side must be mirrored here field for field.
 */
using System.Collections.Generic;

namespace VelteTo.Network.Packets;

/// <summary>
/// Plain data holder for one decoded recipe, filled through the object initializer in Deserialize.
/// </summary>
public class ClientRitualRecipe
{
    public long Id {get;set;}
    public string Name {get;set;}
    public string Description {get;set;}
    public long IconId {get;set;}
    public List<long> InputItemResIds {get;set;}
    public List<uint> InputItemQuantities {get;set;}
    public uint ReqSkillLevel {get;set;}

    public ClientRitualRecipe()
    {
    }
}

public class RitualOpenPacket : NetworkPacket
{
    public override byte PacketId => 80;
    
    public ulong StationEntNetId {get;set;}
    public List<ClientRitualRecipe> Rituals {get;set;}

    public override void Serialize(NetworkBufferWriter writer)
    {
    }

    public static RitualOpenPacket Deserialize(NetworkBufferReader reader)
    {
        ulong id = reader.ReadUInt64();
        List<ClientRitualRecipe> recipes = new List<ClientRitualRecipe>();
        ulong recipeListLen = reader.ReadUInt64();
        for (ulong i = 0; i < recipeListLen; i++)
        {
            long cId = reader.ReadInt64();
            string cName = reader.ReadString();
            string cDescription = reader.ReadString();
            long cIconId = reader.ReadInt64();
            List<long> cInputIds = new List<long>();
            ulong inputIdListLen = reader.ReadUInt64();
            for (ulong j = 0; j < inputIdListLen; j++)
            {
                cInputIds.Add(reader.ReadInt64());
            }
            List<uint> cQuantities = new List<uint>();
            // The quantities have their own UInt64 count, read after the last input id, and it is
            // not checked against the input id count.
            ulong cQuantitiesListLen = reader.ReadUInt64();
            for (ulong j = 0; j < cQuantitiesListLen; j++)
            {
                cQuantities.Add(reader.ReadUInt32());
            }
            uint cSkillLvl = reader.ReadUInt32();
            recipes.Add(new ClientRitualRecipe
            {
                Id = cId,
                Name = cName,
                Description = cDescription,
                IconId = cIconId,
                InputItemResIds = cInputIds,
                InputItemQuantities = cQuantities,
                ReqSkillLevel = cSkillLvl
            });
        }
        return new RitualOpenPacket
        {
            StationEntNetId = id,
            Rituals = recipes
        };
    }
}
