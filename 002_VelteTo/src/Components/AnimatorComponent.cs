/*
 * Finds an Animator under the entity's model, or adds one, then sets its controller and bools from
 * the last AnimatorState. Both Init and RestoreState call Apply, so the state takes effect on
 * whichever of the two comes second. SetBool and SetTrigger pass single changes straight to the
 * animator once it exists.
 */
using VelteTo.Managers;
using VelteTo.Network;
using VelteTo.Utility;
using UnityEngine;

namespace VelteTo.Components
{
    /// <summary>
    /// Drives the animator of an entity's model from the server's AnimatorState (the controller, 0 for
    /// characters and 1 for treasure chests, and the values of its bools) and passes on later changes.
    /// </summary>
    public class AnimatorComponent : MonoBehaviour
    {
        private Animator _animator;
        private AnimatorState _state;

        public void Init(NetworkEntityComponent netEnt)
        {
            // Falls back to this object when the entity has no info or no root model object.
            GameObject model = netEnt.Info != null && netEnt.Info.RootModelObject != null ? netEnt.Info.RootModelObject : gameObject;
            _animator = model.GetComponentInChildren<Animator>();
            if (_animator == null)
            {
                _animator = model.AddComponent<Animator>();
            }

            Apply();
        }

        public void RestoreState(AnimatorState state)
        {
            _state = state;
            Apply();
        }

        public void SetBool(string id, bool value)
        {
            if (_animator != null)
            {
                _animator.SetBool(id, value);
            }
        }

        public void SetTrigger(string id)
        {
            if (_animator != null)
            {
                _animator.SetTrigger(id);
            }
        }

        private void Apply()
        {
            // Either call can come first; nothing is applied until both the animator and a state
            // are present.
            if (_animator == null || _state == null)
            {
                return;
            }

            ResourceManager resourceManager = UnitySingleton<ResourceManager>.Instance;
            // Only id 1 picks the chest controller; any other id, such as 0 or 7, gets the
            // character controller.
            _animator.runtimeAnimatorController = _state.AnimationControllerId == 1
                ? resourceManager.TreasureChestAnimatorController
                : resourceManager.CharacterAnimatorController;
            // Every bool in the state is set on the animator, in the order the state lists them.
            foreach ((string id, bool val) in _state.Bools)
            {
                _animator.SetBool(id, val);
            }
        }
    }
}
