/*
 * Holds an entity's health as restored from network state.
 */
using VelteTo.Managers;
using UnityEngine;
using VelteTo.Network;
using VelteTo.Utility;

namespace VelteTo.Components
{
    public class HealthComponent : MonoBehaviour
    {
        // Public Serializable API Object
        public uint Hp { get; private set; }
        public uint MaxHp { get; private set; }
        public bool IsDead { get; private set; }

        public void RestoreState(HealthState state)
        {
            Hp = state.Hp;
            MaxHp = state.MaxHp;
            // Death is derived here rather than received: zero Hp means dead.
            IsDead = Hp == 0;
        }
    }
}
