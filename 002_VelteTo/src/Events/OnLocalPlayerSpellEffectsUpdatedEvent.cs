using System.Collections.Generic;
using UnityEngine;

namespace VelteTo.Events
{
    public class OnLocalPlayerSpellEffectsUpdatedEvent : IGameEvent
    {
        // new spell effects, we can just use a tuple for this we don't need to have a seperate struct for what is basically 
        // just a dto
        public List<(long spellEffectId, string spellEffectName, string spellEffectDescription, long iconId, uint duration, uint levelRequirement, bool isPositive)> SpellEffects { get; set; }
    }
}
