// Stand-in of the game's server: crafting at the anvil. Its recipes (Gearcrafting) turn copper bars
// into copper gear: crafting takes the materials out of the bag and puts the product, whole and
// marked with its maker, into it, with Gearcrafting exp; a recipe above the crafter's level or
// without its materials fails. The bag's counting and taking of materials serve rituals and
// cooking too.
using System.Collections.Generic;
using System.Linq;
using VelteTo;
using VelteTo.Network;
using VelteTo.Network.Packets;
using VelteTo.UI;

namespace GameServer
{
    /// <summary>What the anvil makes: the product of its materials (item and quantity), from a Gearcrafting level on.</summary>
    public record CraftingRecipe(long Id, long Output, (long item, uint quantity)[] Materials, uint Level, uint Exp);

    public partial class Server
    {
        public List<CraftingRecipe> CraftingRecipes { get; } = new List<CraftingRecipe>
        {
            new CraftingRecipe(1, 10, new[] { (9L, 2u) }, 1, 40),
            new CraftingRecipe(2, 11, new[] { (9L, 3u) }, 2, 60),
        };
    }

    public partial class Session
    {
        private ServerEntity _anvil;

        private void OpenCrafting(ServerEntity anvil)
        {
            _anvil = anvil;
            Send(73, w =>
            {
                w.WriteUInt64(anvil.NetId);
                w.WriteUInt8((byte)Skill.Gearcrafting);
                w.WriteUInt64((ulong)_server.CraftingRecipes.Count);
                foreach (CraftingRecipe recipe in _server.CraftingRecipes)
                {
                    w.WriteInt64(recipe.Id);
                    w.WriteInt64(recipe.Output);
                    WriteMaterials(w, recipe.Materials, recipe.Level);
                }
            });
        }

        private void Craft(long recipeId)
        {
            CraftingRecipe recipe = _server.CraftingRecipes.FirstOrDefault(r => r.Id == recipeId);
            bool crafted = _anvil != null && recipe != null && Level(Skill.Gearcrafting) >= recipe.Level && HasMaterials(recipe.Materials) && HasRoomFor(recipe.Output);
            if (crafted)
            {
                TakeMaterials(recipe.Materials);
                AddToBag(new ItemStack { Item = recipe.Output, Bag = new ItemPropertyBag { creator = _entity.Name, durability = 100, max_durability = 100 } });
                GainExp(Skill.Gearcrafting, recipe.Exp);
            }

            Send(77, w => w.WriteUInt8((byte)(crafted ? CraftStatus.Success : CraftStatus.Failed)));
        }

        private void CloseCrafting()
        {
            _anvil = null;
            Send(75, w => { });
        }

        /// <summary>A recipe's materials as the crafting and ritual windows read them: the items, their quantities, then the level.</summary>
        private static void WriteMaterials(NetworkBufferWriter w, (long item, uint quantity)[] materials, uint level)
        {
            w.WriteUInt64((ulong)materials.Length);
            foreach ((long item, _) in materials) w.WriteInt64(item);
            w.WriteUInt64((ulong)materials.Length);
            foreach ((_, uint quantity) in materials) w.WriteUInt32(quantity);
            w.WriteUInt32(level);
        }

        private uint CountInBag(long item) => (uint)Bag.Values.Where(s => s.Item == item).Sum(s => (long)s.Quantity);

        private bool HasMaterials((long item, uint quantity)[] materials) => materials.All(m => CountInBag(m.item) >= m.quantity);

        /// <summary>Takes the materials out of the bag, from the lowest slots that hold them.</summary>
        private void TakeMaterials(IEnumerable<(long item, uint quantity)> materials)
        {
            foreach ((long item, uint quantity) in materials)
            {
                for (uint left = quantity; left > 0;)
                    left -= TakeFromBag(Bag.Where(s => s.Value.Item == item).Min(s => s.Key), left).Quantity;
            }
        }
    }
}
