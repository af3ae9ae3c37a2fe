/*
 * Keeps listeners keyed first by exact event type and then by a fresh Guid handed back to the
 * caller, who passes that Guid to RemoveEventListener to unsubscribe. TriggerEvent looks up the
 * event's runtime type, so a listener added for a base type or interface is not called for events
 * of derived types.
 */
using System;
using VelteTo.Attributes;
using VelteTo.Events;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace VelteTo.Managers
{
    [UnitySingleton(UnitySingletonAttribute.Type.LoadedFromResources, true, "EventManager")]
    public class EventManager : Utility.UnitySingleton<EventManager>
    {
        public delegate void GameEventDelegate(IGameEvent e);

        private Dictionary<Type, Dictionary<Guid, GameEventDelegate>> _events = new();
        
        public override void Initialize()
        {

        }

        public Guid AddEventListener<T>(Action<T> listener) where T : IGameEvent
        {
            var guid = Guid.NewGuid();
            // The typed listener is wrapped so every type can share one delegate signature; the
            // cast back to T cannot fail because dispatch is keyed by the exact type.
            GameEventDelegate del = e => listener((T)e);
            
            if (_events.ContainsKey(typeof(T)))
            {
                // On a collision the existing listener is kept and the new one is not stored.
                if (_events[typeof(T)].ContainsKey(guid))
                {
                    Debug.LogError($"[EventManager] Guid collision! {guid}");
                }
                else
                {
                    _events[typeof(T)].Add(guid, del);
                }
            }
            else
            {
                var dict = new Dictionary<Guid, GameEventDelegate>
                {
                    {guid, del}
                };
                _events.Add(typeof(T), dict);
            }

            return guid;
        }

        public void RemoveEventListener<T>(Guid guid) where T : IGameEvent
        {
            if (_events.ContainsKey(typeof(T)))
            {
                if (_events[typeof(T)].ContainsKey(guid))
                {
                    _events[typeof(T)].Remove(guid);
                }
                else
                {
                    Debug.LogWarning($"[EventManager] Failed to remove event listener, no listener with guid {guid} existed");
                }
            }
            else
            {
                Debug.LogWarning("[EventManager] Failed to remove event listener for type that had no listeners");
            }
        }

        public void TriggerEvent(IGameEvent e)
        {
            if (!_events.ContainsKey(e.GetType()))
            {
                Debug.LogWarning($"No event listeners for event " + e.GetType());
                return;
            }
            
            // ToList copies the listeners first, so a listener that adds or removes listeners
            // while being called does not change the collection being enumerated.
            foreach (var x in _events[e.GetType()].ToList())
            {
                foreach (var del in x.Value.GetInvocationList())
                {
                    (del as GameEventDelegate)?.Invoke(e);
                }
            }
        }
    }
}
