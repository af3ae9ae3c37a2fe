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

        public Account Find(string email)
        {
            lock (_accounts)
            {
                return _accounts.FirstOrDefault(a => a.Email == email);
            }
        }
    }
}
