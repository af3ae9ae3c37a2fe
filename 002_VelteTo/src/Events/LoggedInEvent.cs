/*
 * Event payload with a single flag saying whether character creation is needed.
 */
using UnityEngine;

namespace VelteTo.Events
{
    public class LoggedInEvent : IGameEvent
    {
        public bool IsCharacterCreationNeeded { get; set; }
    }
}
