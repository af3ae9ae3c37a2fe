/*
 * Marks a network entity as an NPC by registering a yellow minimap blip for its transform when
 * Init runs; restoring its state does nothing.
 */
using VelteTo.Events;
using VelteTo.Managers;
using VelteTo.Network;
using VelteTo.Utility;
using UnityEngine;

namespace VelteTo.Components
{
    public class NPCComponent : MonoBehaviour
    {
        public void Init(NetworkEntityComponent netEnt)
        {
            UnitySingleton<UIManager>.Instance.MinimapUI
                .RegisterBlip(transform, Color.yellow);
        }

        public void RestoreState(NPCState state) { }
    }
}
