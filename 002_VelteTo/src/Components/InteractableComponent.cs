/*
 * Stores the interaction types an entity offers; RestoreState replaces the whole list with the one
 * from network state.
 */
using System;
using VelteTo.Managers;
using System.Collections.Generic;
using UnityEngine;
using VelteTo.Network;

namespace VelteTo.Components
{
    public class InteractableComponent : MonoBehaviour
    {
        // Public Serializable API Object
        public List<InteractionType> Interactions { get; private set; } = new List<InteractionType>();

        public void RestoreState(InteractableState state)
        {
            Interactions = state.Interactions;
        }
    }
}
