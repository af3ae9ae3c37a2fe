/*
 * Draws flat ring meshes under world entities to show which ones the player is hovering over,
 * which one has its interaction menu open, and which ones are combat targets. Event handlers
 * registered in Start change the sets of targets, and LateUpdate moves each ring to 0.1 units
 * above its target every frame and drops rings whose target is gone. Hover rings come from a pool
 * and share one mesh. The interaction ring is a single object created in Awake. Combat rings are
 * created and destroyed per entity, each with its own red material and a thicker mesh.
 */
using System.Collections.Generic;
using System.Linq;
using Galrevia.World.Utility;
using DG.Tweening;
using VelteTo.Events;
using VelteTo.Managers;
using VelteTo.Utility;
using UnityEngine;

namespace VelteTo.Components {
    public class PlayerFocusIndicatorComponent : MonoBehaviour {
        /// <summary>
        /// Pairs a pooled hover ring with the transform it follows and the entity LateUpdate checks
        /// for death. Ent may be null, and then only a destroyed transform removes the ring.
        /// </summary>
        private struct FocusTarget {
            public GameObject IndicatorObject { get; set; }
            public Transform TargetTransform { get; set; }
            public NetworkEntityComponent Ent { get; set; }
        }

        [SerializeField] private int _circleSegments = 12;
        [SerializeField] private float _innerRadius = 1f;
        [SerializeField] private float _thickness = 0.2f;
        [SerializeField] private Material _material;

        /// <summary>
        /// One combat ring per entity; LateUpdate destroys a ring once its key entity has been
        /// destroyed.
        /// </summary>
        private Dictionary<NetworkEntityComponent, MeshFilter> _combatTargets = new Dictionary<NetworkEntityComponent, MeshFilter>();
        
        private NetworkEntityComponent _interactingTargetEnt;
        private Mesh _circleMesh;
        /// <summary>
        /// Hover rings currently shown. Every ring in this list is active, and every ring in the
        /// inactive list below is disabled and waiting to be reused.
        /// </summary>
        private List<FocusTarget> _activeHoverTargetIndicators = new List<FocusTarget>();
        private List<GameObject> _inactiveHoverTargetIndicators = new List<GameObject>();
        /// <summary>
        /// Set by the first qualifying entity of a focus event and cleared by OnEndFocus. If this
        /// target dies or disappears, LateUpdate pools every hover ring, not just that one.
        /// </summary>
        private Transform _primaryFocusTargetTransform;

        private MeshFilter _interactingTargetIndicator;

        /// <summary>
        /// These ids are kept so OnDestroy can remove exactly the listeners that Start added.
        /// </summary>
        private System.Guid _beginFocusEventListenerGuid;
        private System.Guid _endFocusEventListenerGuid;
        private System.Guid _openInteractionMenuEventListenerGuid;
        private System.Guid _onInteractionMenuEntityChangedEventListenerGuid;
        private System.Guid _onInteractionMenuClosedEventListenerGuid;
        private System.Guid _onCombatStartEventListenerGuid;
        private System.Guid _onCombatStopEventListenerGuid;

        #region Unity Functions

        /// <summary>
        /// Runs before Start, so the interaction ring exists before any handler can touch it. The
        /// circle mesh built here is shared by the interaction ring and every hover ring.
        /// </summary>
        private void Awake() {

            var interactingTargetObj = new GameObject("InteractTargetIndicator");
            interactingTargetObj.transform.parent = this.transform;
            _interactingTargetIndicator = interactingTargetObj.AddComponent<MeshFilter>();
            var meshRenderer = interactingTargetObj.AddComponent<MeshRenderer>();
            meshRenderer.material = _material;
            meshRenderer.receiveShadows = false;
            meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

            _circleMesh = MeshGenerator.OutlineCircle(_innerRadius, _thickness, _circleSegments);
            _interactingTargetIndicator.mesh = _circleMesh;
        }

        /// <summary>
        /// The interaction ring is hidden here rather than in Awake; it stays hidden until an
        /// interaction menu event turns it on.
        /// </summary>
        private void Start() {
            var eventManager = UnitySingleton<EventManager>.Instance;
            _beginFocusEventListenerGuid = eventManager.AddEventListener<BeginFocusEvent>(OnBeginFocus);
            _endFocusEventListenerGuid = eventManager.AddEventListener<EndFocusEvent>(OnEndFocus);
            _openInteractionMenuEventListenerGuid = eventManager.AddEventListener<OpenInteractionMenuEvent>(OnOpenInteractionMenu);
            _onInteractionMenuEntityChangedEventListenerGuid = eventManager.AddEventListener<OnInteractionMenuEntityChangedEvent>(OnInteractionMenuEntityChanged);
            _onInteractionMenuClosedEventListenerGuid = eventManager.AddEventListener<OnInteractionMenuClosedEvent>(OnInteractionMenuClosed);
            _onCombatStartEventListenerGuid = eventManager.AddEventListener<OnCombatStartEvent>(OnCombatStart);
            _onCombatStopEventListenerGuid = eventManager.AddEventListener<OnCombatStopEvent>(OnCombatStop);

            _interactingTargetIndicator.gameObject.SetActive(false);
        }

        private void OnDestroy() {
            // Removal is skipped when the manager no longer exists.
            if (UnitySingleton<EventManager>.InstanceExists) {
                UnitySingleton<EventManager>.Instance.RemoveEventListener<BeginFocusEvent>(_beginFocusEventListenerGuid);
                UnitySingleton<EventManager>.Instance.RemoveEventListener<EndFocusEvent>(_endFocusEventListenerGuid);
                UnitySingleton<EventManager>.Instance.RemoveEventListener<OpenInteractionMenuEvent>(_openInteractionMenuEventListenerGuid);
                UnitySingleton<EventManager>.Instance.RemoveEventListener<OnInteractionMenuEntityChangedEvent>(_onInteractionMenuEntityChangedEventListenerGuid);
                UnitySingleton<EventManager>.Instance.RemoveEventListener<OnInteractionMenuClosedEvent>(_onInteractionMenuClosedEventListenerGuid);
                UnitySingleton<EventManager>.Instance.RemoveEventListener<OnCombatStartEvent>(_onCombatStartEventListenerGuid);
                UnitySingleton<EventManager>.Instance.RemoveEventListener<OnCombatStopEvent>(_onCombatStopEventListenerGuid);
            }
        }

        /// <summary>
        /// LateUpdate runs after the other scripts' Update, so each ring is placed at its target's
        /// position for that frame.
        /// </summary>
        private void LateUpdate() {

            if (_activeHoverTargetIndicators.Count > 0) {
                // Targets to remove are first gathered in a separate list, because removing from a
                // List while a foreach runs over it throws an InvalidOperationException.
                var removingTargets = new List<FocusTarget>();
                foreach (var target in _activeHoverTargetIndicators) {
                    var doClear = false;
                    if (target.Ent != null && target.Ent.Health != null && target.Ent.Health.IsDead) {
                        doClear = true;
                    }

                    // A destroyed target's Transform compares equal to null through Unity's
                    // overloaded equality, so this also catches entities that have been despawned.
                    if (doClear || target.TargetTransform == null) {
                        removingTargets.Add(target);
                    }
                    else {
                        target.IndicatorObject.transform.position = target.TargetTransform.position + new Vector3(0f, 0.1f, 0f);
                    }
                }

                if (removingTargets.Any(f => f.TargetTransform == _primaryFocusTargetTransform)) {
                    // Pool and deactivate all active targets
                    foreach (var target in _activeHoverTargetIndicators) {
                        target.IndicatorObject.SetActive(false);
                        _inactiveHoverTargetIndicators.Add(target.IndicatorObject);
                    }

                    _activeHoverTargetIndicators.Clear();
                }
                else {
                    // remove removing targets
                    foreach (var target in removingTargets) {
                        target.IndicatorObject.SetActive(false);
                        _activeHoverTargetIndicators.Remove(target);
                        _inactiveHoverTargetIndicators.Add(target.IndicatorObject);
                    }
                }
            }

            if (_interactingTargetEnt != null) {
                _interactingTargetIndicator.transform.position = _interactingTargetEnt.transform.position + new Vector3(0f, 0.1f, 0f);
            }

            // Destroyed entities are gathered first and removed after the loop, because changing a
            // Dictionary during its own enumeration throws.
            var removingCombatInds = new List<NetworkEntityComponent>();
            foreach (var ind in _combatTargets) {
                var key = ind.Key;
                var val = ind.Value;
                if (key == null) {
                    removingCombatInds.Add(key);
                }
                else {
                    val.transform.position = key.transform.position + new Vector3(0f, 0.1f, 0f);
                }
            }

            foreach (var key in removingCombatInds) {
                Destroy(_combatTargets[key].gameObject);
                _combatTargets.Remove(key);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Reuses the most recently pooled ring, taking the last element so the removal is cheap,
        /// and builds a new one only when the pool is empty. Either way the ring is recorded as
        /// active and switched on.
        /// </summary>
        private GameObject AddFocusTargetIndicator(Transform target, NetworkEntityComponent ent) {
            GameObject focusTargetIndicator = null;
            if (_inactiveHoverTargetIndicators.Count == 0) {
                focusTargetIndicator = new GameObject("FocusTargetIndicator");
                focusTargetIndicator.transform.parent = this.transform;
                var meshFilter = focusTargetIndicator.AddComponent<MeshFilter>();
                var meshRenderer = focusTargetIndicator.AddComponent<MeshRenderer>();
                meshRenderer.material = _material;
                meshRenderer.receiveShadows = false;
                meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                meshFilter.mesh = _circleMesh;
            }
            else {
                focusTargetIndicator = _inactiveHoverTargetIndicators[_inactiveHoverTargetIndicators.Count - 1];
                _inactiveHoverTargetIndicators.RemoveAt(_inactiveHoverTargetIndicators.Count - 1);
            }

            _activeHoverTargetIndicators.Add(new FocusTarget {
                IndicatorObject = focusTargetIndicator,
                TargetTransform = target,
                Ent = ent
            });
            focusTargetIndicator.SetActive(true);
            return focusTargetIndicator;
        }

        /// <summary>
        /// Each combat ring gets a copy of the base material so that tinting it red leaves the
        /// shared material alone, while the base alpha is kept. The ring is 1.5 times as thick, for
        /// example 0.3 when _thickness is 0.2. It also gets its own mesh and a 0.5-second punch of
        /// 0.1 scale.
        /// </summary>
        private MeshFilter CreateCombatTargetIndicator() {
            var combatTargetIndicator = new GameObject("CombatTargetIndicator");
            combatTargetIndicator.transform.parent = this.transform;
            var meshFilter = combatTargetIndicator.AddComponent<MeshFilter>();
            var meshRenderer = combatTargetIndicator.AddComponent<MeshRenderer>();
            meshRenderer.material = new Material(_material);
            var targetColor = Color.red;
            targetColor.a = _material.color.a;
            meshRenderer.material.color = targetColor;
            meshRenderer.receiveShadows = false;
            meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            var outlineCircle = MeshGenerator.OutlineCircle(_innerRadius, _thickness * 1.5f, _circleSegments);
            meshFilter.mesh = outlineCircle;
            var punchScale = Vector3.one * .1f;
            combatTargetIndicator.transform.DOPunchScale(punchScale, 0.5f, 10, 1);
            return meshFilter;
        }

        /// <summary>
        /// Each focus event replaces the whole hover set: all rings go back to the pool, then one
        /// ring is added per entity that is not null, is not already shown by the interaction ring,
        /// and has an Interactable. If the primary target is already set, it is kept and not
        /// replaced by this event's first entity.
        /// </summary>
        private void OnBeginFocus(BeginFocusEvent e) {
            foreach (var target in _activeHoverTargetIndicators) {
                target.IndicatorObject.SetActive(false);
                _inactiveHoverTargetIndicators.Add(target.IndicatorObject);
            }

            _activeHoverTargetIndicators.Clear();

            foreach (var ent in e.FocusedEnts) {
                if (ent == null) {
                    continue;
                }

                if (_interactingTargetEnt != null && _interactingTargetEnt == ent) {
                    continue;
                }

                if (ent.Interactable == null) {
                    continue;
                }

                if (_primaryFocusTargetTransform == null) {
                    _primaryFocusTargetTransform = ent.transform;
                }

                AddFocusTargetIndicator(ent.transform, ent);
            }
        }

        /// <summary>
        /// Returns every hover ring to the pool and clears the primary target, so the next focus
        /// event can choose a new one.
        /// </summary>
        private void OnEndFocus(EndFocusEvent e) {
            foreach (var target in _activeHoverTargetIndicators) {
                target.IndicatorObject.SetActive(false);
                _inactiveHoverTargetIndicators.Add(target.IndicatorObject);
            }

            _activeHoverTargetIndicators.Clear();
            _primaryFocusTargetTransform = null;
        }

        /// <summary>
        /// DOTween punch of 0.1 on each axis over 0.5 seconds, with 10 vibrations and elasticity 1.
        /// The scale returns to its start value afterwards.
        /// </summary>
        private void PunchScaleOnInteractionIndicator() {
            var punchScale = Vector3.one * .1f;
            _interactingTargetIndicator.transform.DOPunchScale(punchScale, 0.5f, 10, 1);
        }

        /// <summary>
        /// The ring follows only the first focused entity. A null list leaves the ring as it was.
        /// </summary>
        private void OnOpenInteractionMenu(OpenInteractionMenuEvent e) {
            if (e.FocusedEnts == null) {
                return;
            }

            _interactingTargetIndicator.gameObject.SetActive(true);
            _interactingTargetEnt = e.FocusedEnts.First();
            PunchScaleOnInteractionIndicator();
        }

        /// <summary>
        /// A null entity is ignored, so the ring stays on the previous interaction target.
        /// </summary>
        private void OnInteractionMenuEntityChanged(OnInteractionMenuEntityChangedEvent e) {
            if (e.FocusedEnt != null) {
                _interactingTargetIndicator.gameObject.SetActive(true);
                _interactingTargetEnt = e.FocusedEnt;
                PunchScaleOnInteractionIndicator();
            }
        }

        /// <summary>
        /// Clearing the entity also stops LateUpdate from moving the ring, and lets OnBeginFocus
        /// show a hover ring for that entity again.
        /// </summary>
        private void OnInteractionMenuClosed(OnInteractionMenuClosedEvent e) {
            _interactingTargetIndicator.gameObject.SetActive(false);
            _interactingTargetEnt = null;
        }

        /// <summary>
        /// A second start event for the same entity only logs a warning, which keeps one ring per
        /// entity.
        /// </summary>
        private void OnCombatStart(OnCombatStartEvent e) {
            if (_combatTargets.ContainsKey(e.TargetEnt)) {
                Debug.LogWarning($"[PlayerFocusIndicatorComponent::OnCombatStart] _combatTargets already contained an indicator for net ent {e.TargetEnt.NetId}");
                return;
            }

            var indicator = CreateCombatTargetIndicator();
            _combatTargets.Add(e.TargetEnt, indicator);
        }

        /// <summary>
        /// A stop event for an entity with no ring is logged and ignored, so unmatched stops do
        /// nothing else.
        /// </summary>
        private void OnCombatStop(OnCombatStopEvent e) {
            if (!_combatTargets.ContainsKey(e.TargetEnt)) {
                Debug.LogWarning($"[PlayerFocusIndicatorComponent::OnCombatStop] _combatTargets did not contain an indicator for net ent {e.TargetEnt.NetId}");
                return;
            }

            Destroy(_combatTargets[e.TargetEnt].gameObject);
            _combatTargets.Remove(e.TargetEnt);
        }

        #endregion

    }
}
