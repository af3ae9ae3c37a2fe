// Stand-in of the game's server: the accounts of its data file, each with its character once made.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using VelteTo.UI;

namespace GameServer
{
    public class Character
    {
        public string Name { get; set; }
        /// <summary>Class points: artisan, explorer, warrior, ascetic.</summary>
        public byte[] Classes { get; set; } = { 2, 2, 2, 2 };
        /// <summary>Stats: stamina, strength, smarts, speed.</summary>
        public byte[] Stats { get; set; } = { 5, 5, 5, 5 };
        /// <summary>Body: hair, hair colour, facial hair, facial hair colour, skin colour, shirt colour, pants colour, bulk, height.</summary>
        public byte[] Body { get; set; } = { 1, 0, 0, 0, 0, 1, 2, 2, 2 };
        public float X { get; set; } = 110f;
        public float Z { get; set; } = 40f;
        /// <summary>The bag's slots (0 to 15) that hold something.</summary>
        public Dictionary<byte, ItemStack> Inventory { get; set; } = new Dictionary<byte, ItemStack>
        {
            [0] = new ItemStack { Item = 0, Quantity = 25 }, [1] = new ItemStack { Item = 3, Quantity = 2 },
            [2] = new ItemStack { Item = 5 }, [3] = new ItemStack { Item = 6 }, [4] = new ItemStack { Item = 4 },
        };
        /// <summary>The bank's slots (0 to Session.BankSize - 1) that hold something.</summary>
        public Dictionary<byte, ItemStack> Bank { get; set; } = new Dictionary<byte, ItemStack>();
        /// <summary>The experience gained in each skill.</summary>
        public Dictionary<VelteTo.Skill, uint> Exp { get; set; } = new Dictionary<VelteTo.Skill, uint>();
        /// <summary>The state of each quest started.</summary>
        public Dictionary<long, VelteTo.Network.Packets.QuestCompletionState> Quests { get; set; } = new Dictionary<long, VelteTo.Network.Packets.QuestCompletionState>();
        public Dictionary<VelteTo.ItemSlot, ItemStack> Equipped { get; set; } = new Dictionary<VelteTo.ItemSlot, ItemStack>
        {
            [VelteTo.ItemSlot.MainHand] = new ItemStack { Item = 1, Bag = new ItemPropertyBag { durability = 60, max_durability = 100 } },
        };
    }

    /// <summary>Items of one kind in a bag or equipment slot, with their property bag (durability, enchantment...).</summary>
    public class ItemStack
    {
        public long Item { get; set; }
        public uint Quantity { get; set; } = 1;
        public ItemPropertyBag Bag { get; set; } = new ItemPropertyBag();

        /// <summary>The property bag as the client reads it (its JsonUtility over the bag's fields).</summary>
        public string BagJson => JsonSerializer.Serialize(Bag, new JsonSerializerOptions { IncludeFields = true });

        /// <summary>A plain stack (no durability, enchantment or maker) takes more of its item.</summary>
        public bool IsPlain => Bag.durability < 0 && Bag.enchantment_id < 0 && Bag.creator == null;
    }

    public class Account
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public ulong PlayerId { get; set; }
        public Character Character { get; set; }
    }

    public class Accounts
    {
        private readonly List<Account> _accounts;

        private Accounts(List<Account> accounts)
        {
            _accounts = accounts;
        }

        public static Accounts Load(string path) => new Accounts(JsonSerializer.Deserialize<List<Account>>(File.ReadAllText(path)));

        public bool IsNameTaken(string name)
        {
            lock (_accounts)
            {
                return _accounts.Any(a => string.Equals(a.Character?.Name, name, System.StringComparison.OrdinalIgnoreCase));
            }
        }

        public Account Find(string email)
        {
            lock (_accounts)
            {
                return _accounts.FirstOrDefault(a => a.Email == email);
            }
        }
    }
}
