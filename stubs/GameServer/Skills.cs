// Stand-in of the game's server: each character's skills. A skill's level follows from its
// experience (level n is reached at 50 * n * (n - 1) exp: 100 for level 2, 300 for level 3...);
// gaining exp tells the client (ExpPacket) and so does a new level (LvlUpPacket).
using System;
using System.Collections.Generic;
using VelteTo;

namespace GameServer
{
    public partial class Session
    {
        public static uint ExpForLevel(uint level) => 50u * level * (level - 1);

        public static uint LevelOf(uint exp)
        {
            uint level = 1;
            while (ExpForLevel(level + 1) <= exp) level++;
            return level;
        }

        private uint Level(Skill skill) => LevelOf(Account.Character.Exp.GetValueOrDefault(skill));

        private void SendSkills() => Send(17, w =>
        {
            Skill[] skills = Enum.GetValues<Skill>();
            w.WriteUInt64((ulong)skills.Length);
            foreach (Skill skill in skills)
            {
                uint level = Level(skill);
                w.WriteUInt8((byte)skill);
                w.WriteUInt32(level);
                w.WriteUInt32(Account.Character.Exp.GetValueOrDefault(skill));
                w.WriteUInt32(ExpForLevel(level));
                w.WriteUInt32(ExpForLevel(level + 1));
            }
        });

        /// <summary>Adds the exp to the skill and tells the client, with the new level when one is reached.</summary>
        internal void GainExp(Skill skill, uint exp)
        {
            uint before = Level(skill);
            Account.Character.Exp[skill] = Account.Character.Exp.GetValueOrDefault(skill) + exp;
            Send(15, w =>
            {
                w.WriteUInt64(_entity.NetId);
                w.WriteUInt8((byte)skill);
                w.WriteUInt32(exp);
            });
            uint level = Level(skill);
            if (level == before) return;
            Send(16, w =>
            {
                w.WriteUInt64(_entity.NetId);
                w.WriteUInt8((byte)skill);
                w.WriteUInt32(level);
                w.WriteUInt32(ExpForLevel(level));
                w.WriteUInt32(ExpForLevel(level + 1));
            });
        }
    }
}
