// Stand-in of the game's server: the accounts of its data file, each with its character once made.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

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
        /// <summary>Inventory slot to (item id, quantity).</summary>
        public Dictionary<byte, (long item, uint quantity)> Inventory { get; set; } = new Dictionary<byte, (long, uint)> { [0] = (0, 25), [1] = (3, 2), [2] = (5, 1), [3] = (6, 1) };
        public Dictionary<VelteTo.ItemSlot, long> Equipped { get; set; } = new Dictionary<VelteTo.ItemSlot, long> { [VelteTo.ItemSlot.MainHand] = 1 };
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
