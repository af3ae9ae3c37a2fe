/*
 * Event payload holding one target NetworkEntityComponent, null until assigned.
 */
using VelteTo.Components;
using UnityEngine;

namespace VelteTo.Events
{
    public class OnCombatStopEvent : IGameEvent
    {
        public NetworkEntityComponent TargetEnt { get; set; }
    }
}
