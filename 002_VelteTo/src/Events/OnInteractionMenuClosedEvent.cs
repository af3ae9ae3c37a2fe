/*
 * Event type with no payload; raising it is the whole signal.
 */
using UnityEngine;

namespace VelteTo.Events
{
    public class OnInteractionMenuClosedEvent : IGameEvent
    {

    }
}
