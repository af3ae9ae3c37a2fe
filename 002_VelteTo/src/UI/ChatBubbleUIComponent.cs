/*
 * Shows a chat message above a character on the UI canvas and removes itself after a fixed
 * lifetime or once the character is gone. Initialize sets the text, restarts the age counter and
 * snaps into place. After that, Update checks the age and LateUpdate moves the bubble toward the
 * character's projected screen point. Awake caches the RectTransform and the managers that
 * UpdatePosition depends on.
 */
using VelteTo.Components;
using VelteTo.Managers;
using VelteTo.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace VelteTo.UI
{
    public class ChatBubbleUIComponent : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _text;
        /// <summary>
        /// Compared in Update against the time since Initialize. The default is four seconds.
        /// </summary>
        [SerializeField] private float _lifetimeSeconds = 4f;

        private RectTransform _rectTransform;
        private TimeSince _timeSinceSpawn;
        private Transform _anchorTransform;
        private Vector2 _targetScreenPosition;
        private bool _isInitialized;
        private InfoComponent _character;
        private Vector3 _verticalOffset;
        private GameManager _gameManager;
        private UIManager _uiManager;

        /// <summary>
        /// The Lerp factor is PositionSmoothing × deltaTime. At 60 fps that is 0.75, so each frame
        /// covers three quarters of the remaining distance. Below 45 fps the factor exceeds 1, and
        /// because Vector2.Lerp clamps it, the bubble snaps straight to the target.
        /// </summary>
        private const float PositionSmoothing = 45f;

        private const float VerticalOffset = 4.25f;

        public void Initialize(string message, InfoComponent character)
        {
            _isInitialized = true;
            _text.text = message;
            _timeSinceSpawn = 0;
            _anchorTransform = character.transform;
            _character = character;

            // Snapping avoids a visible slide from the prefab's initial position on the first
            // frame.
            UpdatePosition(smooth: false);
        }

        /// <summary>
        /// The call inside resolves to UnityEngine.Object.Destroy(Object), because it takes an
        /// argument, so it does not recurse into this method.
        /// </summary>
        public void Destroy()
        {
            Destroy(gameObject);
        }

        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();

            _gameManager = UnitySingleton<GameManager>.Instance;
            _uiManager = UnitySingleton<UIManager>.Instance;

            _verticalOffset = new Vector3(0, VerticalOffset, 0);
        }

        private void Update()
        {
            if (!_isInitialized)
                return;

            if (_timeSinceSpawn >= _lifetimeSeconds)
            {
                Destroy();
            }
        }

        private void LateUpdate()
        {
            if (!_isInitialized)
                return;

            // Unity's overloaded == treats a destroyed InfoComponent as null, so despawned
            // characters are caught here before _anchorTransform is read.
            if (_character == null)
            {
                // A chat bubble might hang around even though the player left the zone,
                // so it is removed once its character is gone.
                Destroy(gameObject);
                return;
            }

            UpdatePosition(smooth: true);
        }

        private void UpdatePosition(bool smooth)
        {
            // The anchor sits VerticalOffset (4.25) world units above the character's transform.
            Vector3 worldPosition = _anchorTransform.position + _verticalOffset;

            // A negative dot product between the camera's forward vector and the offset to the
            // point means the point is behind the camera. WorldToScreenPoint would otherwise still
            // return a projected position for it.
            if (Vector3.Dot(_gameManager.MainCamera.transform.forward, worldPosition - _gameManager.MainCamera.transform.position) < 0)
            {
                // Bubble is behind the camera so just move it outside the view of camera. After that, there's not need to smooth it out.
                _targetScreenPosition = new Vector2(-1000, -1000);
                smooth = false;
            }
            else
            {
                Vector2 screenPosition = _gameManager.MainCamera.WorldToScreenPoint(worldPosition);
                // The point is converted to canvas space because anchoredPosition is measured in
                // canvas units, not screen pixels.
                _targetScreenPosition = _uiManager.GetCanvasPositionFromScreenPosition(screenPosition);
            }

            if (smooth)
            {
                _rectTransform.anchoredPosition = Vector2.Lerp(_rectTransform.anchoredPosition, _targetScreenPosition, PositionSmoothing * Time.deltaTime);
            }
            else
            {
                _rectTransform.anchoredPosition = _targetScreenPosition;
            }
        }
    }
}
