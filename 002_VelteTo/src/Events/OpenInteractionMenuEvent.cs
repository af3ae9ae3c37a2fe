/*
 * Event payload with a list of NetworkEntityComponent and an optional Vector2 position, either of
 * which may be null.
 */
using System.Collections.Generic;
using VelteTo.Components;
using UnityEngine;

namespace VelteTo.Events
{
    public class OpenInteractionMenuEvent : IGameEvent
    {
        public List<NetworkEntityComponent> FocusedEnts { get; set; }
        public Vector2? FocusedPosition { get; set; }
    }
}
