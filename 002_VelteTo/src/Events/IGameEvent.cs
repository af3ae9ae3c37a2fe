/*
 * Abstract base class with no members, from which every event class shown derives.
 */
using UnityEngine;

namespace VelteTo.Events
{
    public abstract class IGameEvent
    {
    }
}
