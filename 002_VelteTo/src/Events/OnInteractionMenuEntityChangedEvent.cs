/*
 * Event payload holding one focused NetworkEntityComponent, null until assigned.
 */
using VelteTo.Components;
using UnityEngine;

namespace VelteTo.Events
{
    public class OnInteractionMenuEntityChangedEvent : IGameEvent
    {
        public NetworkEntityComponent FocusedEnt { get; set; }
    }
}
