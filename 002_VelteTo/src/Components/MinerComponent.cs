/*
 * Keeps the last MinerState passed to RestoreState; Init, called once by the owning network
 * entity, does nothing.
 */
using VelteTo.Managers;
using VelteTo.Network;
using VelteTo.Utility;
using UnityEngine;

namespace VelteTo.Components
{
    public class MinerComponent : MonoBehaviour
    {
        public void Init(NetworkEntityComponent netEnt) { }

        public void RestoreState(MinerState state)
        {
            _restoredState = state;
        }

        private MinerState _restoredState;
    }
}
