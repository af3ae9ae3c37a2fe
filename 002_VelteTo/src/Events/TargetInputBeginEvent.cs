/*
 * Event type with no payload; its type alone carries the meaning.
 */
using UnityEngine;

namespace VelteTo.Events
{
    public class TargetInputBeginEvent : IGameEvent
    {
    }
}
