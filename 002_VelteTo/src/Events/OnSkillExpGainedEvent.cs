/*
 * Event payload pairing a Skill with an unsigned experience amount.
 */
using UnityEngine;

namespace VelteTo.Events
{
    public class OnSkillExpGainedEvent : IGameEvent
    {
        public Skill Skill { get; set; }
        public uint Exp { get; set; }
    }
}
