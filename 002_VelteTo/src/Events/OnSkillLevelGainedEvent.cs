/*
 * Event payload with a Skill, its new level, and experience figures for the current and next
 * level.
 */
using UnityEngine;

namespace VelteTo.Events
{
    public class OnSkillLevelGainedEvent : IGameEvent
    {
        public Skill Skill { get; set; }
        public uint Level { get; set; }
        public uint ExpToCurrentLevel { get; set; }
        public uint ExpToNextLevel { get; set; }
    }
}
