/*
 * Event payload with a 2D destination plus a separate 3D hit point and surface normal.
 */
using VelteTo.Components;
using UnityEngine;

namespace VelteTo.Events
{
    public class MovementInputEvent : IGameEvent
    {
        public Vector2 Destination { get; set; }

        public Vector3 DestinationHitPoint { get; set; }
        public Vector3 DestinationNormal { get; set; }
    }
}
