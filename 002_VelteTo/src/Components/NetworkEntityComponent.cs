/*
 * Turns a list of networked state records into matching components on this object and keeps its
 * transform in step with incoming transform states. The first Initialize call restores every
 * state, with RestoreState creating each component on demand; later calls only take a new
 * transform. Update then waits one extra frame before calling Init, in a fixed order, on the
 * components that have it. It also applies any transform that was held back while the entity was
 * moving.
 */
using System.Collections.Generic;
using VelteTo.Managers;
using VelteTo.Network;
using VelteTo.Utility;
using UnityEngine;

namespace VelteTo.Components
{
    public class NetworkEntityComponent : MonoBehaviour
    {
        public ulong NetId { get; private set; }

        // Available State components
        public InfoComponent Info { get; private set; }
        public CharacterMovementComponent Movement { get; private set; }
        public HealthComponent Health { get; private set; }
        public ItemComponent Item { get; private set; }
        public InteractableComponent Interactable { get; private set; }
        public PlayerComponent Player { get; private set; }
        public EquipmentComponent Equipment { get; private set; }
        public NPCComponent NPC { get; private set; }
        public FisherComponent Fisher { get; private set; }
        public ClassComponent Class { get; private set; }
        public QuestGiverComponent QuestGiver { get; private set; }
        public AnimatorComponent Animator { get; private set; }
        public MinerComponent Miner { get; private set; }

        private void Update()
        {
            if (!_isInitialized)
            {
                return;
            }

            // Checked every frame after initialisation, ahead of the one-time setup, so a
            // held-back transform lands on the first frame the movement component reports it has
            // stopped.
            if (_queuedTransformState != null && Movement != null && !Movement.IsMoving)
            {
                ApplyTransformState(_queuedTransformState);
                _queuedTransformState = null;
                Debug.Log($"[NetworkEntityComponent::RestoreTransformState] Ent {NetId} applied queued transform state");
            }

            if (_isComponentInitializationDone)
            {
                return;
            }

            // The first Update after Initialize only sets this flag and the Init calls happen on
            // the next one, so one full frame separates them.
            if (!_isWaitingForComponentInitialization)
            {
                _isWaitingForComponentInitialization = true;
                return;
            }

            _isWaitingForComponentInitialization = false;
            _isComponentInitializationDone = true;

            // Order matters for components that read others in Init: PlayerComponent.Init reads
            // Info, which RestoreState creates rather than this list. Info, Health, Item,
            // Interactable and Class get no Init call.
            Movement?.Init(this);
            Equipment?.Init(this);
            Player?.Init(this);
            NPC?.Init(this);
            Fisher?.Init(this);
            QuestGiver?.Init(this);
            Miner?.Init(this);
            Animator?.Init(this);
        }

        public void Initialize(ulong netId, List<(uint stateId, EntityState state)> state)
        {
            // Repeat calls ignore the netId and every state except the first TransformState in the
            // list.
            if (_isInitialized)
            {
                // We might receive a transform state after being initialized
                // Component states that require initialization must be handled in Init()
                foreach (var entry in state)
                {
                    if (entry.stateId == TransformState.Id)
                    {
                        RestoreState(entry);
                        break;
                    }
                }

                return;
            }

            NetId = netId;
            gameObject.name = $"NetworkEntity {netId} ";

            // States are restored in list order. A TransformState listed before MovementState is
            // therefore applied at once with terrain snapping, because Movement does not exist
            // yet.
            foreach (var entry in state)
            {
                RestoreState(entry);
            }

            Debug.Log(
                $"Initialized Network Entity {NetId} with {state.Count} components.");

            // Set last, so Update does nothing until every state has been restored.
            _isInitialized = true;
        }

        /// <summary>
        /// Each known id creates its component the first time and reuses it afterwards, then passes
        /// the state on. The cast throws if the state object does not match its id, and an unknown
        /// id is logged and skipped. A TransformState goes to the transform itself rather than to a
        /// component.
        /// </summary>
        public void RestoreState((uint stateId, EntityState state) entry)
        {
            if (entry.stateId == InfoState.Id)
            {
                var s = (InfoState)entry.state;
                Info = Info ?? gameObject.AddComponent<InfoComponent>();
                Info.RestoreState(s);
            }
            else if (entry.stateId == TransformState.Id)
            {
                var s = (TransformState)entry.state;
                RestoreTransformState(s);
            }
            else if (entry.stateId == MovementState.Id)
            {
                var s = (MovementState)entry.state;
                Movement = Movement ?? gameObject.AddComponent<CharacterMovementComponent>();
                Movement.RestoreState(s);
            }
            else if (entry.stateId == HealthState.Id)
            {
                var s = (HealthState)entry.state;
                Health = Health ?? gameObject.AddComponent<HealthComponent>();
                Health.RestoreState(s);
            }
            else if (entry.stateId == ItemState.Id)
            {
                var s = (ItemState)entry.state;
                Item = Item ?? gameObject.AddComponent<ItemComponent>();
                Item.RestoreState(s);
            }
            else if (entry.stateId == InteractableState.Id)
            {
                var s = (InteractableState)entry.state;
                Interactable = Interactable ?? gameObject.AddComponent<InteractableComponent>();
                Interactable.RestoreState(s);
            }
            else if (entry.stateId == PlayerState.Id)
            {
                var s = (PlayerState)entry.state;
                Player = Player ?? gameObject.AddComponent<PlayerComponent>();
                Player.RestoreState(s);
            }
            else if (entry.stateId == EquipmentState.Id)
            {
                var s = (EquipmentState)entry.state;
                Equipment = Equipment ?? gameObject.AddComponent<EquipmentComponent>();
                Equipment.RestoreState(s);
            }
            else if (entry.stateId == NPCState.Id)
            {
                var s = (NPCState)entry.state;
                NPC = NPC ?? gameObject.AddComponent<NPCComponent>();
                NPC.RestoreState(s);
            }
            else if (entry.stateId == FisherState.Id)
            {
                var s = (FisherState)entry.state;
                Fisher = Fisher ?? gameObject.AddComponent<FisherComponent>();
                Fisher.RestoreState(s);
            }
            else if (entry.stateId == ClassState.Id)
            {
                var s = (ClassState)entry.state;
                Class = Class ?? gameObject.AddComponent<ClassComponent>();
                Class.RestoreState(s);
            }
            else if (entry.stateId == QuestGiverState.Id)
            {
                var s = (QuestGiverState)entry.state;
                QuestGiver = QuestGiver ?? gameObject.AddComponent<QuestGiverComponent>();
                QuestGiver.RestoreState(s);
            }
            else if (entry.stateId == MinerState.Id)
            {
                var s = (MinerState)entry.state;
                Miner = Miner ?? gameObject.AddComponent<MinerComponent>();
                Miner.RestoreState(s);
            }
            else if (entry.stateId == AnimatorState.Id)
            {
                var s = (AnimatorState)entry.state;
                Animator = Animator ?? gameObject.AddComponent<AnimatorComponent>();
                Animator.RestoreState(s);
            }
            else
            {
                Debug.LogError(
                    $"Failed to restore EntityState (unknown state type)! stateId was {entry.stateId}");
            }
        }

        private void RestoreTransformState(TransformState state)
        {
            // While the entity moves, only the newest transform is kept: a second one replaces the
            // first with a warning, and Update applies it once movement stops.
            if (Movement != null && Movement.IsMoving)
            {
                if (_queuedTransformState != null)
                {
                    Debug.LogWarning(gameObject.name +
                                     " already has queued transform state");
                }

                _queuedTransformState = state;
                Debug.Log($"[NetworkEntityComponent::RestoreTransformState] Ent {NetId} is moving, queuing transform state restore");
            }
            else
            {
                ApplyTransformState(state);
            }
        }

        private void ApplyTransformState(TransformState state)
        {
            // snapToTerrain is true only when there is no movement component. Either way y comes
            // from the terrain lookup and never from the state.
            var snapToTerrain = Movement == null;

            var pos = new Vector3(state.PositionX, 0, state.PositionZ);
            pos.y = UnitySingleton<WorldManager>.Instance.Terrain.GetHeightAtPosition(pos, snapToTerrain);
            transform.position = pos;
            transform.localScale =
                new Vector3(state.ScaleX, state.ScaleY, state.ScaleZ);
            transform.localEulerAngles = new Vector3(state.RotationX, state.RotationY,
                state.RotationZ);
        }

        /// <summary>
        /// Drops a held-back transform so that it is never applied.
        /// </summary>
        public void ClearQueuedTransformState()
        {
            _queuedTransformState = null;
        }

        /// <summary>
        /// _isInitialized guards both Update and repeat Initialize calls; the other two flags step
        /// Update through waiting one frame and then making the one-time Init calls.
        /// </summary>
        private bool _isInitialized;
        private bool _isWaitingForComponentInitialization;
        private bool _isComponentInitializationDone;

        // At times, another state (ex. MovementState) determines whether transform state should be applied or not
        private TransformState _queuedTransformState;
    }
}
