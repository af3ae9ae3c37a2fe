// Stand-in of the game's server: the small world it serves. The map, the item cache and the
// enchantment cache are made with the client's own classes and serialized by them, so the client
// downloads exactly what it would cache.
using System.Collections.Generic;
using Galrevia.World.Data;
using UnityEngine;
using VelteTo;
using VelteTo.Resources;

namespace GameServer
{
    public class WorldContent
    {
        public const uint MapVersion = 4;
        public const ulong ItemsVersion = 5;
        public const ulong EnchantmentsVersion = 1;
        public const int MapSize = 3;
        public const int SeaLevel = 3;

        public WorldContent()
        {
            Items = MakeItems();
        }

        public GameTerrainData Map { get; } = MakeMap();
        public ItemCache Items { get; }
        public EnchantmentCache Enchantments { get; } = new EnchantmentCache(EnchantmentsVersion, new Dictionary<long, EnchantmentResource>
        {
            [1] = new EnchantmentResource(1, "Sharpness", 0),
            [2] = new EnchantmentResource(2, "Warding", 0),
        });

        public byte[] MapBytes { get { Map.Serialize(out List<byte> bytes, new List<Galrevia.World.EntityComponent>()); return bytes.ToArray(); } }
        public byte[] ItemBytes { get { Items.Serialize(out List<byte> bytes); return bytes.ToArray(); } }
        public byte[] EnchantmentBytes { get { Enchantments.Serialize(out List<byte> bytes); return bytes.ToArray(); } }

        /// <summary>Corner height on the grid of tile corners: a hill in the middle, a lake in the south east, flat at 5 elsewhere.</summary>
        public static int CornerHeight(int x, int z)
        {
            float hill = Vector2.Distance(new Vector2(x, z), new Vector2(24, 24));
            float lake = Vector2.Distance(new Vector2(x, z), new Vector2(40, 8));
            if (lake < 5f) return 1;
            if (hill < 6f) return 5 + Mathf.RoundToInt((6f - hill) / 2f);
            return 5;
        }

        private static GameTerrainData MakeMap()
        {
            var map = new GameTerrainData(MapVersion, MapSize, SeaLevel);
            foreach (GameTerrainChunkData chunk in map.Chunks.Values)
            {
                for (int i = 0; i < 256; i++)
                {
                    int x = chunk.X * 16 + i % 16, z = chunk.Y * 16 + i / 16;
                    var h = new TileHeightData
                    {
                        bl = (byte)CornerHeight(x, z), br = (byte)CornerHeight(x + 1, z),
                        tl = (byte)CornerHeight(x, z + 1), tr = (byte)CornerHeight(x + 1, z + 1),
                    };
                    chunk.Heightmap[i] = h;
                    chunk.Walkmap[i] = (byte)(h.AverageHeight < SeaLevel ? 0 : 1);
                    chunk.Paintmap[i] = (byte)(h.AverageHeight < SeaLevel ? 2 : h.AverageHeight > 5 ? 3 : 1);
                }

                chunk.ZoneId = chunk.X == 2 ? 1UL : 0UL;
            }

            map.Zones.Entries.Add(new ZoneData.ZoneDataEntry { Id = 1, Name = "Harbour", MusicTrackId = 1, AmbienceId = 1, ColorR = 0.2f, ColorG = 0.4f, ColorB = 0.8f });
            map.Zones.ZoneIdCounter = 2;
            map.Chunks[new Vector2Int(0, 0)].Props.Add(new GamePropData { ModelId = 1, Layer = PropLayer.Flora, PositionX = 9f, PositionY = 7.5f, PositionZ = 9f, ScaleX = 1f, ScaleY = 1f, ScaleZ = 1f });
            map.Chunks[new Vector2Int(1, 1)].MapBlips.Add(new GameMapBlipData { IconId = 0, PositionX = 72f, PositionY = 12f, PositionZ = 72f });
            map.Chunks[new Vector2Int(2, 0)].AudioSources.Add(new AudioSourceData { AudioClipId = 0, PositionX = 120f, PositionY = 4.5f, PositionZ = 24f, DistanceMin = 2f, DistanceMax = 30f, IsLooping = true });
            return map;
        }

        /// <summary>What examining each item tells.</summary>
        public Dictionary<long, string> Descriptions { get; } = new Dictionary<long, string>();

        private ItemCache MakeItems()
        {
            var items = new Dictionary<long, ItemResource>();
            void Add(long id, string name, string plural, ItemType type, ushort model, uint value, ItemResource.ItemAttributes attributes, string description)
            {
                items[id] = new ItemResource(id, name.ToLowerInvariant().Replace(' ', '_'), name, plural, type, model, model, value, true, 0, attributes);
                Descriptions[id] = description;
            }

            Add(0, "Coins", "Coins", ItemType.Currency, 10, 1, new ItemResource.ItemAttributes(), "Shiny coins of the harbour's mint.");
            Add(1, "Bronze sword", "Bronze swords", ItemType.Weapon, 11, 20, new ItemResource.ItemAttributes { Damage = 4, EquipmentSlot = ItemSlot.MainHand }, "A short blade of bronze.");
            Add(2, "Wooden shield", "Wooden shields", ItemType.Armor, 12, 15, new ItemResource.ItemAttributes { Armor = 3, EquipmentSlot = ItemSlot.OffHand, CanBlock = true }, "Planks bound with iron.");
            Add(3, "Raw fish", "Raw fish", ItemType.Ingredient, 13, 3, new ItemResource.ItemAttributes(), "A fish, still wet.");
            Add(4, "Cooked fish", "Cooked fish", ItemType.Consumable, 14, 6, new ItemResource.ItemAttributes { HealAmount = 5 }, "It smells good.");
            Add(5, "Frying pan", "Frying pans", ItemType.Tool, 15, 8, new ItemResource.ItemAttributes { IngredientSlots = 2 }, "A pan for the stove.");
            Add(6, "Fishing rod", "Fishing rods", ItemType.Weapon | ItemType.Tool, 16, 10, new ItemResource.ItemAttributes { EquipmentSlot = ItemSlot.MainHand, CanFish = true }, "A rod with a line and a hook.");
            Add(7, "Copper ore", "Copper ore", ItemType.Ingredient, 17, 4, new ItemResource.ItemAttributes(), "Green-streaked ore.");
            Add(8, "Fish bait", "Fish bait", ItemType.Ingredient, 13, 1, new ItemResource.ItemAttributes(), "Bits of fish for the hook.");
            Add(9, "Copper bar", "Copper bars", ItemType.Ingredient, 17, 10, new ItemResource.ItemAttributes(), "A bar of smelted copper.");
            Add(10, "Copper dagger", "Copper daggers", ItemType.Weapon, 11, 30, new ItemResource.ItemAttributes { Damage = 3, EquipmentSlot = ItemSlot.MainHand }, "A short copper blade.");
            Add(11, "Copper helm", "Copper helms", ItemType.Armor, 12, 40, new ItemResource.ItemAttributes { Armor = 2, EquipmentSlot = ItemSlot.Head }, "A helm hammered from copper.");
            Add(20, "Berries", "Berries", ItemType.Consumable, 0, 2, new ItemResource.ItemAttributes { HealAmount = 2 }, "Sweet and a little sour.");
            return new ItemCache(ItemsVersion, items);
        }
    }
}
