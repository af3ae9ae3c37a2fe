/*
 * Event payload of (Stat, uint) pairs; the list starts empty rather than null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VelteTo.Events
{
    public class OnLocalPlayerStatsUpdatedEvent : IGameEvent
    {
        public List<(Stat, uint)> Stats { get; set; } = new List<(Stat, uint)>();
    }
}
