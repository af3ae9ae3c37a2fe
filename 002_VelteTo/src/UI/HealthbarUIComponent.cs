/*
 * A floating health bar that follows a character on screen and destroys itself when its lifetime
 * runs out or the character is gone. Initialize binds the character and snaps the bar to it.
 * Refresh rereads HP, updates the text and fill width, and restarts the lifetime, so each call
 * keeps the bar visible longer. Each LateUpdate projects a point above the character into canvas
 * space and eases the bar toward it.
 */
using VelteTo.Components;
using VelteTo.Managers;
using VelteTo.Utility;
using TMPro;
using UnityEngine;

namespace VelteTo.UI
{
    public class HealthbarUIComponent : MonoBehaviour
    {
        [SerializeField] private float _lifetimeSeconds = 6f;
        [SerializeField] private TextMeshProUGUI _text = null!;
        [SerializeField] private RectTransform _fillRect = null!;

        /// <summary>
        /// The smoothing is a lerp factor per second. At 60 fps each frame moves the bar about a
        /// third (20 × 0.0167 ≈ 0.33) of the remaining distance.
        /// </summary>
        private const float PositionSmoothing = 20f; 
        /// <summary>
        /// Height in world units above the anchor transform where the bar is placed.
        /// </summary>
        private const float VerticalOffset = 3.25f;
        
        private InfoComponent? _character;
        private RectTransform _rectTransform = null!;
        private Transform _anchorTransform = null!;
        private Vector2 _targetScreenPosition;
        private bool _isInitialized = false;

        private TimeSince _timeSinceSpawn;
        private uint _hp;
        private uint _maxHp;

        private GameManager _gameManager = null!;
        private UIManager _uiManager = null!;
        private Vector3 _verticalOffset;

        /// <summary>
        /// LateUpdate does nothing until this has run. The first placement is done without
        /// smoothing so the bar does not slide in from where it spawned.
        /// </summary>
        public void Initialize(InfoComponent character)
        {
            _character = character;
            _anchorTransform = character.transform;
            _isInitialized = true;
            Refresh();
            UpdatePosition(false);
        }

        public void Refresh()
        {
            // Assigning 0 restarts the elapsed-time counter, so the lifetime counts again from
            // now.
            _timeSinceSpawn = 0;

            _hp = _character!.Health.Hp;
            _maxHp = _character!.Health.MaxHp;
            _text.text = string.Format("{0}/{1}", _hp, _maxHp);
            // This is the fraction of full health. For example, 30 of 120 HP gives 0.25, so the
            // fill covers a quarter of the bar's width, measured from the left edge.
            float fill = (float)_hp / _maxHp;
            _fillRect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, fill * _rectTransform.sizeDelta.x);
        }

        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
            _gameManager = UnitySingleton<GameManager>.Instance;
            _uiManager = UnitySingleton<UIManager>.Instance;
            _verticalOffset = new Vector3(0f, VerticalOffset, 0f);
        }

        private void LateUpdate()
        {
            if(!_isInitialized)
                return;
            // Once the character is gone, the bar removes itself.
            if(_character == null)
            {
                Destroy(gameObject);
                return;
            }
            if(_timeSinceSpawn >= _lifetimeSeconds)
            {
                Destroy(gameObject);
                return;
            }
            UpdatePosition(true);
        }

        private void UpdatePosition(bool smooth)
        {
            // The bar is anchored at a point above the character. A negative dot product with the
            // camera's forward vector means that point lies behind the camera.
            Vector3 worldPosition = _anchorTransform.position + _verticalOffset;

            // If target position is behind player object, hide it off-screen
            if (Vector3.Dot(_gameManager.MainCamera.transform.forward, worldPosition - _gameManager.MainCamera.transform.position) < 0)
            {
                // Behind the camera the bar is moved far off the canvas, and it jumps there at
                // once instead of easing.
                _targetScreenPosition = new Vector2(-1000, -1000);
                smooth = false;
            }
            else
            {
                Vector2 screenPosition = _gameManager.MainCamera.WorldToScreenPoint(worldPosition);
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
