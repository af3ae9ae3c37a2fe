// Stand-in of the game's server: the skill guide. Asked for a skill's guide (SkillGuideOpenRequest),
// the server answers with its text and the player's level and exp in it (SkillGuideOpen).
using System.Collections.Generic;
using VelteTo;

namespace GameServer
{
    public partial class Session
    {
        private static readonly Dictionary<Skill, string> SkillGuides = new Dictionary<Skill, string>
        {
            [Skill.Cooking] = "Cook raw food on a stove to make it good to eat. The better the cook, the less gets burnt.",
            [Skill.Mining] = "Mine ore from rocks that show streaks of metal, and smelt it at a furnace.\nLevel 1: copper ore, from the copper rock west of the harbour.",
            [Skill.Gearcrafting] = "Make weapons, armour and tools at an anvil.",
            [Skill.Ritual] = "Perform rituals at an altar, on yourself or on others.",
        };

        private void SendSkillGuide(Skill skill)
        {
            if (!SkillGuides.TryGetValue(skill, out string text)) return;
            Send(41, w =>
            {
                w.WriteUInt8((byte)skill);
                w.WriteString(text);
                w.WriteUInt32(Level(skill));
                w.WriteUInt32(Account.Character.Exp.GetValueOrDefault(skill));
            });
        }
    }
}
