// Stand-in of the game's server: character creation, checked by the rules the client shows (8 class
// points, each 0 to 5; 20 stat points, each 0 to 10; a free name of letters and spaces; body choices
// within the lists of the client's start).
using System.Linq;
using VelteTo.Network;
using VelteTo.Network.Packets;

namespace GameServer
{
    public partial class Session
    {
        public const int ClassPoints = 8, MaxClassValue = 5, StatPoints = 20, MaxStatValue = 10;
        private static readonly string[] ClassNames = { "Artisan", "Explorer", "Warrior", "Ascetic" };

        /// <summary>How many choices each body value has: hair, hair colour, facial hair, facial hair colour, skin, shirt, pants, bulk, height.</summary>
        private static readonly int[] BodyChoices = { 4, 6, 3, 6, 3, 6, 6, 6, 6 };

        private void HandleClassInfo(NetworkBufferReader reader)
        {
            byte[] classes = Read(reader, 4);
            Send(51, w =>
            {
                w.WriteString(ClassTitle(classes));
                w.WriteString($"+{classes[0] * 5}% crafting speed\n+{classes[1] * 5}% walking speed\n+{classes[2] * 2} damage\n+{classes[3] * 5}% ritual power");
            });
        }

        public static string ClassTitle(byte[] classes)
        {
            int best = classes.Max();
            if (best == 0) return "Novice";
            string[] top = ClassNames.Where((_, i) => classes[i] == best).ToArray();
            return top.Length == 1 ? top[0] : "Wanderer";
        }

        private void HandleStatInfo(NetworkBufferReader reader)
        {
            byte[] stats = Read(reader, 4);
            Send(53, w => w.WriteString($"Health {10 + stats[0] * 2}\nDamage +{stats[1]}\nExperience +{stats[2] * 2}%\nSpeed +{stats[3] * 3}%"));
        }

        private void HandleCharacterCreation(NetworkBufferReader reader)
        {
            string name = reader.ReadString();
            byte[] classes = Read(reader, 4), stats = Read(reader, 4), body = Read(reader, 9);
            CharacterCreationResponseStatus status = Account == null || Account.Character != null ? CharacterCreationResponseStatus.ErrorInvalidName
                : body.Where((v, i) => v >= BodyChoices[i]).Any() ? CharacterCreationResponseStatus.ErrorInvalidBodyCustomization
                : classes.Sum(c => c) != ClassPoints || classes.Any(c => c > MaxClassValue) ? CharacterCreationResponseStatus.ErrorInvalidClass
                : stats.Sum(s => s) != StatPoints || stats.Any(s => s > MaxStatValue) ? CharacterCreationResponseStatus.ErrorInvalidStats
                : !IsValidName(name) ? CharacterCreationResponseStatus.ErrorInvalidName
                : _server.Accounts.IsNameTaken(name) ? CharacterCreationResponseStatus.ErrorNameTaken
                : CharacterCreationResponseStatus.Success;
            if (status == CharacterCreationResponseStatus.Success)
            {
                Account.Character = new Character { Name = name, Classes = classes, Stats = stats, Body = body };
                Server.Log($"{Account.Email} created {name}");
            }

            Send(49, w => w.WriteUInt8((byte)status));
        }

        public static bool IsValidName(string name)
            => name.Length >= 3 && name.Length <= 16 && name.Trim() == name && name.All(c => char.IsLetter(c) || c == ' ');

        private static byte[] Read(NetworkBufferReader reader, int count) => Enumerable.Range(0, count).Select(_ => reader.ReadUInt8()).ToArray();
    }
}
