/*
 * Event payload holding one target NetworkEntityComponent, null until assigned.
 */
using VelteTo.Components;
using UnityEngine;

namespace VelteTo.Events
{
    public class TargetInputCompleteEvent : IGameEvent
    {
        public NetworkEntityComponent TargetEntity { get; set; }
    }
}
