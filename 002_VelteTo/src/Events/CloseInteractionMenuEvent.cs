/*
 * Event type with no payload; its type alone carries the meaning.
 */
using UnityEngine;

namespace VelteTo.Events
{
    public class CloseInteractionMenuEvent : IGameEvent
    {
        // no fields
    }
}
