/*
 * Event payload holding one unsigned 64-bit zone id.
 */
using UnityEngine;

namespace VelteTo.Events
{
    public class LocalPlayerZoneChangedEvent : IGameEvent
    {
        public ulong ZoneId { get; set; }
    }
}
