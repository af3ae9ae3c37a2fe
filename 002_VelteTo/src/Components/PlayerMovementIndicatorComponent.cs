/*
 * Shows a ring marker where the player last clicked to walk. Two ring meshes are built once, and
 * the marker is placed on the clicked surface when MovementInputEvent arrives. Both rings then
 * shrink away through tweens. The marker hides when movement ends at that destination or when
 * HideMovementIndicatorEvent arrives.
 */
using Galrevia.World.Utility;
using DG.Tweening;
using VelteTo.Events;
using VelteTo.Managers;
using VelteTo.Utility;
using UnityEngine;

namespace VelteTo.Components
{
    public class PlayerMovementIndicatorComponent : MonoBehaviour
    {
        [Header("Outline")]
        [SerializeField]
        private MeshFilter _outlineMeshFilter = null;

        [SerializeField]
        private float _radius = 0.3f;

        [SerializeField]
        private float _thickness = 0.2f;

        [SerializeField]
        private float _outlineRadius = 0.4f;
        
        [SerializeField]
        private float _outlineThickness = 0.3f;

        private MeshFilter _meshFilter = null;
        private bool _isMeshCreated;
        private Vector2 _movementDestination;

        private System.Guid _movementInputEventListenerGuid;
        private System.Guid _endPlayerMovementEventListenerGuid;
        private System.Guid _hideMovementIndicatorEventListenerGuid;

        private void Start()
        {
            _meshFilter = GetComponent<MeshFilter>();

            // Both rings use 8 segments; the flag prevents a second build.
            if (!_isMeshCreated)
            {
                _meshFilter.mesh = MeshGenerator.OutlineCircle(_radius, _thickness, 8);
                _outlineMeshFilter.mesh = MeshGenerator.OutlineCircle(_outlineRadius, _outlineThickness, 8);
                _isMeshCreated = true;
            }

            _movementInputEventListenerGuid = UnitySingleton<EventManager>.Instance.AddEventListener<MovementInputEvent>(OnMovementInput);
            _endPlayerMovementEventListenerGuid = UnitySingleton<EventManager>.Instance.AddEventListener<EndPlayerMovementEvent>(OnEndMovement);
            _hideMovementIndicatorEventListenerGuid = UnitySingleton<EventManager>.Instance.AddEventListener<HideMovementIndicatorEvent>(OnHide);
            // Deactivation comes after subscribing; Start runs only once, so the subscriptions are
            // not repeated when the marker is shown again.
            gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            // Removal is skipped when the manager no longer exists.
            if (UnitySingleton<EventManager>.InstanceExists)
            {
                UnitySingleton<EventManager>.Instance.RemoveEventListener<MovementInputEvent>(_movementInputEventListenerGuid);
                UnitySingleton<EventManager>.Instance.RemoveEventListener<EndPlayerMovementEvent>(_endPlayerMovementEventListenerGuid);
                UnitySingleton<EventManager>.Instance.RemoveEventListener<HideMovementIndicatorEvent>(_hideMovementIndicatorEventListenerGuid);
            }
        }

        private void OnMovementInput(MovementInputEvent e)
        {
            // The rings tilt to the ground normal. The main ring sits 0.075 above the hit point,
            // just over the outline at 0.07.
            Quaternion surfaceRotation = Quaternion.FromToRotation(Vector3.up, e.DestinationNormal);

            transform.rotation = surfaceRotation;
            transform.position = e.DestinationHitPoint + new Vector3(0f, 0.075f, 0f);

            _outlineMeshFilter.transform.rotation = surfaceRotation;
            _outlineMeshFilter.transform.position = e.DestinationHitPoint + new Vector3(0f, 0.07f, 0f);

            _movementDestination = e.Destination;
            gameObject.SetActive(true);

            // MAIN INDICATOR
            {
                transform.localScale = Vector3.one;
                // Killing running tweens lets a new click restart from full size. The main ring
                // shrinks to nothing over 1.5 seconds and the outline over 0.75.
                transform.DOKill();
                transform.DOScale(0f, 1.5f);
            }

            // OUTLINE INDICATOR
            {
                _outlineMeshFilter.transform.localScale = Vector3.one;
                _outlineMeshFilter.transform.DOKill();
                _outlineMeshFilter.transform.DOScale(0f, 0.75f);
            }

        }

        private void OnEndMovement(EndPlayerMovementEvent e)
        {
            // An end event 0.25 units or more from the current destination belongs to an earlier
            // move and is ignored.
            if (Vector2.Distance(e.Destination, _movementDestination) >= 0.25f)
            {
                return;
            }

            _movementDestination = Vector2.zero;
            gameObject.SetActive(false);
        }

        private void OnHide(HideMovementIndicatorEvent e)
        {
            _movementDestination = Vector2.zero;
            gameObject.SetActive(false);
        }
    }
}
