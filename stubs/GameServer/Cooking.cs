// Stand-in of the game's server: cooking on the stove and smelting at the furnace, both in the
// client's cooking window. The player puts cookware (tools: a pan's ingredient slots open the
// stove's) and ingredients (one of each item) into the station's slots. Cooking makes the recipe of
// the station's skill that takes exactly those ingredients with its cookware in place, as many times
// as asked and the bag allows, one a second on the world's ticks: each time one of each ingredient
// leaves the bag and the output comes in with the skill's exp, unless the cook's level is below the
// recipe's, which burns it.
using System;
using System.Collections.Generic;
using System.Linq;
using VelteTo;
using VelteTo.Network.Packets;
using VelteTo.Resources;

namespace GameServer
{
    /// <summary>What a station makes: its skill, the cookware it needs, the ingredients it takes, the output, from a level on, and the exp.</summary>
    public record CookingRecipe(Skill Skill, long[] Cookware, long[] Ingredients, long Output, uint Level, uint Exp);

    public partial class Server
    {
        public List<CookingRecipe> CookingRecipes { get; } = new List<CookingRecipe>
        {
            new CookingRecipe(Skill.Cooking, new long[] { 5 }, new long[] { 3 }, 4, 1, 30),
            new CookingRecipe(Skill.Mining, new long[0], new long[] { 7 }, 9, 1, 25),
        };
    }

    public partial class Session
    {
        /// <summary>The world's ticks that one cooking takes: a second.</summary>
        private const int CookTicks = 4;

        /// <summary>The station in use, what its slots hold (each the bag slot and item it came from) and the job under way (Target 0: none).</summary>
        private class CookingStation
        {
            public Skill Skill;
            public byte CookwareSlots, IngredientSlots;
            public readonly Dictionary<(CookingSlotType type, byte slot), (byte bagSlot, long item)> Slots = new Dictionary<(CookingSlotType, byte), (byte, long)>();
            public CookingRecipe Recipe;
            public uint Target, Done;
            public int Ticks;
        }

        private CookingStation _station;

        /// <summary>The stove cooks, with one cookware slot whose cookware opens the ingredient slots; the furnace smelts, with one ingredient slot.</summary>
        private void OpenCooking(ServerEntity entity, bool smelting)
        {
            _station = smelting
                ? new CookingStation { Skill = Skill.Mining, IngredientSlots = 1 }
                : new CookingStation { Skill = Skill.Cooking, CookwareSlots = 1 };
            Send(30, w =>
            {
                w.WriteUInt64(entity.NetId);
                w.WriteUInt8(_station.CookwareSlots);
                w.WriteUInt8(_station.IngredientSlots);
                w.WriteUInt8((byte)_station.Skill);
            });
        }

        private List<long> InSlots(CookingSlotType type) => _station.Slots.Where(s => s.Key.type == type).Select(s => s.Value.item).ToList();

        private byte IngredientSlots => (byte)(_station.IngredientSlots + InSlots(CookingSlotType.Cookware).Sum(i => ItemOf(i).Attributes.IngredientSlots));

        /// <summary>How many times the bag holds one of each ingredient in the slots (1 while there are none).</summary>
        private uint MaxCookQuantity => InSlots(CookingSlotType.Ingredient).Select(CountInBag).DefaultIfEmpty(1u).Min();

        /// <summary>Takes the bag slot's item into a free slot of its kind (a tool as cookware, an ingredient); an item already there is refused.</summary>
        private void AddToCooking(CookingSlotType type, byte slot, byte bagSlot)
        {
            bool isCookware = type == CookingSlotType.Cookware;
            if (_station == null || _station.Target > 0 || !Bag.TryGetValue(bagSlot, out ItemStack stack) || _station.Slots.ContainsKey((type, slot))
                || slot >= (isCookware ? _station.CookwareSlots : IngredientSlots) || !ItemOf(stack.Item).ItemType.HasFlag(isCookware ? ItemType.Tool : ItemType.Ingredient)
                || _station.Slots.Values.Any(s => s.bagSlot == bagSlot || s.item == stack.Item)) return;
            _station.Slots[(type, slot)] = (bagSlot, stack.Item);
            SendCookingSlot(35, type, bagSlot, slot);
        }

        /// <summary>Empties the slot; removed cookware takes the ingredient slots it opened, with what they held.</summary>
        private void RemoveFromCooking(CookingSlotType type, byte slot)
        {
            if (_station == null || _station.Target > 0 || !_station.Slots.Remove((type, slot), out (byte bagSlot, long item) removed)) return;
            foreach ((CookingSlotType, byte) closed in _station.Slots.Keys.Where(k => k.type == CookingSlotType.Ingredient && k.slot >= IngredientSlots).ToList())
                _station.Slots.Remove(closed);
            SendCookingSlot(36, type, slot, removed.bagSlot);
        }

        /// <summary>CookingAddItem (35: from the bag slot to the slot) or CookingRemoveItem (36: the other way), with the ingredient slots and quantity now.</summary>
        private void SendCookingSlot(byte packetId, CookingSlotType type, byte from, byte to) => Send(packetId, w =>
        {
            w.WriteUInt8((byte)type);
            w.WriteUInt8(from);
            w.WriteUInt8(to);
            w.WriteUInt8(IngredientSlots);
            w.WriteUInt32(MaxCookQuantity);
        });

        private void BeginCooking(uint quantity)
        {
            if (_station == null || _station.Target > 0) return;
            List<long> cookware = InSlots(CookingSlotType.Cookware), ingredients = InSlots(CookingSlotType.Ingredient);
            _station.Recipe = _server.CookingRecipes.FirstOrDefault(r => r.Skill == _station.Skill && r.Cookware.All(cookware.Contains)
                && r.Ingredients.Length == ingredients.Count && r.Ingredients.All(ingredients.Contains));
            _station.Target = Math.Min(quantity, MaxCookQuantity);
            if (_station.Recipe == null || _station.Target == 0)
            {
                SendSystemChat("Nothing comes of that here.");
                EndCooking(CookingStatus.Failed);
                return;
            }

            (_station.Done, _station.Ticks) = (0, 0);
            Send(38, w =>
            {
                w.WriteInt64(_station.Recipe.Output);
                w.WriteUInt32(_station.Target);
                w.WriteFloat(CookTicks / (float)VelteTo.Managers.NetworkManager.ServerWorldTicksPerSecond);
            });
        }

        /// <summary>On the world's tick: the next one of the job is made (or burnt) once its second is up.</summary>
        private void TickCooking()
        {
            lock (_gate)
            {
                CookingStation station = _station;
                if (station == null || _entity == null || station.Target == 0 || ++station.Ticks % CookTicks != 0) return;
                CookingRecipe recipe = station.Recipe;
                if (recipe.Ingredients.Any(i => CountInBag(i) == 0) || !HasRoomFor(recipe.Output))
                {
                    EndCooking(CookingStatus.Failed);
                    return;
                }

                TakeMaterials(recipe.Ingredients.Select(i => (i, 1u)));
                CookingStatus status = Level(recipe.Skill) < recipe.Level ? CookingStatus.Burnt : CookingStatus.Success;
                if (status == CookingStatus.Success)
                {
                    AddToBag(new ItemStack { Item = recipe.Output });
                    GainExp(recipe.Skill, recipe.Exp);
                }

                if (++station.Done == station.Target) EndCooking(status);
                else Send(39, w => { w.WriteUInt32(station.Done); w.WriteUInt8((byte)status); });
            }
        }

        /// <summary>The job ends (CookingFinish with the number made, 0 when it failed) and its ingredients leave the slots, as the window clears them.</summary>
        private void EndCooking(CookingStatus status)
        {
            uint done = status == CookingStatus.Failed ? 0 : _station.Done;
            foreach ((CookingSlotType, byte) slot in _station.Slots.Keys.Where(k => k.type == CookingSlotType.Ingredient).ToList()) _station.Slots.Remove(slot);
            _station.Target = 0;
            Send(39, w =>
            {
                w.WriteUInt32(done);
                w.WriteUInt8((byte)status);
            });
        }

        private void CloseCooking()
        {
            _station = null;
            Send(32, w => { });
        }
    }
}
