/*
 * Keeps a character's networked info plus one tuple per skill holding experience, level and the
 * experience thresholds of the current and next level. The getters walk the list and return the
 * first entry whose skill matches, or a default when none does. AddSkillExp and SetSkillLvl change
 * matching entries in place. Neither adds an entry, so calling them for a skill that is not in the
 * list has no effect, and the getters keep returning their defaults.
 */
using System.Collections.Generic;
using VelteTo.Components;
using VelteTo.Network;
using VelteTo.Utility;

namespace VelteTo {
    public class PlayerCharacter {
        /// <summary>
        /// The world character is the 'InfoComponent' for this character, containing the networked primary key
        /// as well as the character name
        /// </summary>
        public InfoComponent WorldCharacter { get; set; }
        /// <summary>
        /// List of all the skills on this character, in the range of their
        /// skill (enum value), the skill exp, the skill level, the exp needed for the current level, and the exp needed for the next level.
        /// </summary>
        public List<(Skill,
            uint SkillExp,
            uint SkillLevel,
            uint ExpForCurrentLevel,
            uint ExpForNextLevel)> Skills { get; set; } = new();

        /// <summary>
        /// Gets the skill level of a skill, if the player hasn't a skill then 1 is returned
        /// </summary>
        /// <param name="skill">The skill we want the level of it</param>
        /// <returns>The Skill's level or 1 if the player doesn't have the selected skill</returns>
        public uint GetSkillLevel(Skill skill){
            // Tuple fields are read by position: Item1 is the skill, Item2 the exp, Item3 the
            // level, and Item4 and Item5 the current and next level thresholds. If a skill appears
            // twice, only its first entry is ever read.
            var lenght = Skills.Count;
            for (int i = 0;i < lenght;++i){
                var skillTouple = Skills[i];
                if (skillTouple.Item1 == skill){
                    return skillTouple.Item3;
                }
            }
            // A missing skill reports level 1, while the exp getters below report 0 for it.
            return 1;
        }

        /// <summary>
        /// Gets the skill's total exp, if the player hasn't a skill then 0 is returned
        /// </summary>
        /// <param name="skill">The skill we want the exp of it</param>
        /// <returns>The Skill's exp or 0 if the player doesn't have the selected skill</returns>
        public uint GetSkillExp(Skill skill){
            var lenght = Skills.Count;
            for (int i = 0;i < lenght;++i){
                var skillTouple = Skills[i];
                if (skillTouple.Item1 == skill){
                    return skillTouple.Item2;
                }
            }
            return 0;
        }

        /// <summary>
        /// Gets exp needed for the current skill's level.
        /// </summary>
        /// <param name="skill">skill The skill we want the exp needed for current lvl</param>
        /// <returns>The exp needed for the current level or 0 if the player doesn't have the selected skill</returns>
        public uint GetSkillExpForCurrentLevel(Skill skill) {
            var lenght = Skills.Count;
            for (int i = 0;i < lenght;++i){
                var skillTouple = Skills[i];
                if (skillTouple.Item1 == skill){
                    return skillTouple.Item4;
                }
            }
            return 0;
        }

        /// <summary>
        /// Gets exp needed for the next skill's level.
        /// </summary>
        /// <param name="skill">skill The skill we want the exp needed for next lvl</param>
        /// <returns>The exp needed for the next level or 0 if the player doesn't have the selected skill</returns>
        public uint GetSkillExpForNextLevel(Skill skill) {
            var lenght = Skills.Count;
            for (int i = 0;i < lenght;++i){
                var skillTouple = Skills[i];
                if (skillTouple.Item1 == skill){
                    return skillTouple.Item5;
                }
            }
            return 0;
        }
        
        /// <summary>
        /// Add only exp to the skill.
        /// </summary>
        /// <param name="skill">The user's skill.</param>
        /// <param name="exp">Amount of exp the player has gained for the skill.</param>
        public void AddSkillExp(Skill skill, uint exp) {
            var lenght = Skills.Count;
            for (int i = 0;i < lenght;++i){
                // Each element is a value-type tuple, so this is a copy; the write-back below is
                // what stores the change, and without it the list would keep the old exp.
                var skillTouple = Skills[i];
                if (skillTouple.Item1 == skill){
                    // Only exp changes here; level and thresholds stay as they are until
                    // SetSkillLvl is called. For example, 120 exp plus 30 gives 150 at the same
                    // level. As a uint sum, a total past uint.MaxValue wraps around in an
                    // unchecked context.
                    skillTouple.Item2 += exp;
                }
                // Every element is written back, matched or not, and duplicate entries of the
                // skill all receive the exp.
                Skills[i] = skillTouple;
            }
        }

        /// <summary>
        /// Set skill's level and exp needed for current and next level.
        /// </summary>
        /// <param name="skill">The user's skill.</param>
        /// <param name="lvl">User's new level for the skill.</param>
        /// <param name="expToCurrentLevel">Exp needed for the current level. </param>
        /// <param name="expToNextLevel">Exp needed for the next level.</param>
        public void SetSkillLvl(Skill skill, uint lvl, uint expToCurrentLevel, uint expToNextLevel) {
            // Sets the level and both thresholds together, but leaves the stored exp untouched;
            // only AddSkillExp changes exp.
            var lenght = Skills.Count;
            for (int i = 0;i < lenght;++i){
                var skillTouple = Skills[i];
                if (skillTouple.Item1 == skill){
                    skillTouple.Item3 = lvl;
                    skillTouple.Item4 = expToCurrentLevel;
                    skillTouple.Item5 = expToNextLevel;
                }
                Skills[i] = skillTouple;
            }
        } 
    };
}
