/*
 * Event payload holding a single Vector2 destination, defaulting to zero.
 */
using UnityEngine;

namespace VelteTo.Events
{
    public class EndPlayerMovementEvent : IGameEvent
    {
        public Vector2 Destination { get; set; }
    }
}
