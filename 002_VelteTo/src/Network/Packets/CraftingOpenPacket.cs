/*
 * Decodes the recipe list sent when a crafting station opens. Deserialize reads the station's
 * network entity id and a skill byte, then a count-prefixed list of recipes. Each recipe holds its
 * id, output resource id, two separately counted lists of input ids and input quantities, and a
 * required skill level. ClientCraftingRecipe is the plain holder that each decoded recipe is
 * copied into.
 */
using System.Collections.Generic;

namespace VelteTo.Network.Packets
{
    public class ClientCraftingRecipe
    {
        public long Id { get; set; }
        public long OutputItemResId { get; set; }
        public List<long> InputItemResIds { get; set; }
        public List<uint> InputItemQuantities { get; set; }
        public uint ReqSkillLevel { get; set; }
    }

    public class CraftingOpenPacket : NetworkPacket
    {
        public override byte PacketId => 73;

        public ulong StationEntNetId { get; set; }
        public Skill CraftingSkill { get; set; }
        public List<ClientCraftingRecipe> Recipes { get; set; }

        public override void Serialize(NetworkBufferWriter writer)
        {
        }

        public static CraftingOpenPacket Deserialize(NetworkBufferReader reader)
        {
            var stationEntNetId = reader.ReadUInt64();
            var skillId = (Skill)reader.ReadUInt8();
            // Counts are 64-bit. For example, a count of 1 followed by an id, an output, an id
            // count of 2 with two ids, a quantity count of 2 with two quantities, and a level
            // builds a one-recipe list.
            var numRecipes = reader.ReadUInt64();
            var recipes = new List<ClientCraftingRecipe>();
            for (ulong i = 0; i < numRecipes; i++)
            {
                var recipeId = reader.ReadInt64();
                var outputId = reader.ReadInt64();

                var numInputResIds = reader.ReadUInt64();
                var inputIds = new List<long>();
                for (ulong j = 0; j < numInputResIds; j++)
                {
                    inputIds.Add(reader.ReadInt64());
                }

                // The quantities carry their own count, read after every id. The code stores both
                // lists as received without comparing their lengths.
                var numInputQtys = reader.ReadUInt64();
                var inputQtys = new List<uint>();
                for (ulong j = 0; j < numInputQtys; j++)
                {
                    inputQtys.Add(reader.ReadUInt32());
                }

                var reqSkillLevel = reader.ReadUInt32();
                recipes.Add(new ClientCraftingRecipe
                {
                    Id = recipeId,
                    OutputItemResId = outputId,
                    InputItemResIds = inputIds,
                    InputItemQuantities = inputQtys,
                    ReqSkillLevel = reqSkillLevel
                });
            }
            return new CraftingOpenPacket
            {
                StationEntNetId = stationEntNetId,
                CraftingSkill = skillId,
                Recipes = recipes,
            };
        }
    }
}
