/*
 * Event payload holding a reference to a Unity GameObject.
 */
using UnityEngine;

namespace VelteTo.Events
{
    public class LocalPlayerSpawnedEvent : IGameEvent
    {
        public GameObject GameObject { get; set; }
    }
}
