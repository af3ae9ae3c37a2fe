/*
 * Event payload holding a list of NetworkEntityComponent; the list is null until assigned.
 */
using System.Collections.Generic;
using VelteTo.Components;
using UnityEngine;

namespace VelteTo.Events
{
    public class BeginFocusEvent : IGameEvent
    {
        public List<NetworkEntityComponent> FocusedEnts { get; set; }
    }
}
