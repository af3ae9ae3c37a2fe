/*
 * Floating combat text pinned above an entity on screen. Initialize must be called first: it
 * caches components and managers, chooses the text, color and style for the hit, starts a delayed
 * fade, and places the text at once. Each frame after that, Update raises the world offset and
 * re-projects it to canvas space with smoothing, and destroys the object when the lifetime ends.
 */
using DG.Tweening;
using VelteTo.Components;
using VelteTo.Managers;
using VelteTo.Network.Packets;
using VelteTo.Utility;
using UnityEngine;

namespace VelteTo.UI
{
    public class DamageTextUIComponent : MonoBehaviour
    {   
        [SerializeField] float _lifetimeSeconds = 3.0f;
        [SerializeField] private float _moveSpeed = 6.0f;
        [SerializeField] private Color _missColor = Color.blue;
        [SerializeField] private Color _healColor = Color.green;
        [SerializeField] private Color _poisonColor = Color.red;

        private TMPro.TextMeshProUGUI _text;

        private InfoComponent _ent;
        
        private RectTransform _rectTransform;
        private CanvasGroup _canvasGroup;

        /// <summary>
        /// Update does nothing until Initialize sets this.
        /// </summary>
        private bool _isInitialized = false;

        private GameManager _gameManager;
        private UIManager _uiManager;

        private TimeSince _timeSinceSpawn;
        /// <summary>
        /// The world-space offset from the entity's position; x is a fixed random jitter and y
        /// grows over time.
        /// </summary>
        private Vector3 _verticalOffset;

        private Vector3 _targetScreenPosition;
        private const float PositionSmoothing = 20.0f;
        private const float VerticalOffset = 1.0f;

        /// <summary>
        /// The text follows the entity while _ent is non-null; otherwise it stays where it was last
        /// placed.
        /// </summary>
        private void Update()
        {
            if(!_isInitialized) return; // Safety check

            // Self destruct after lifetime elapses
            if (_timeSinceSpawn >= _lifetimeSeconds)
            {
                Destroy(gameObject);
                return;
            }

            // Move position upwards slightly over time
            _verticalOffset.y += _moveSpeed * Time.deltaTime;

            // Track entities position
            if (_ent != null) {
                UpdatePosition(true);
            }
        }

        private void UpdatePosition(bool smooth)
        {
            // Figure out entity and world position
            Vector3 worldPosition = _ent.transform.position + _verticalOffset;

            // Behind the camera
            bool isBehind = Vector3.Dot(_gameManager.MainCamera.transform.forward, worldPosition - _gameManager.MainCamera.transform.position) < 0;

            if (isBehind)
            {
                _targetScreenPosition = new Vector2(-1000, -1000); // Push far off-screen if behind the camera
                // Snaps instead of lerping, so the text does not slide across the screen toward
                // the off-screen point.
                smooth = false;
            }
            else
            {
                // Figure out target screen position
                Vector2 screenPosition = _gameManager.MainCamera.WorldToScreenPoint(worldPosition);

                // Convert screen position to canvas space for UI
                _targetScreenPosition = _uiManager.GetCanvasPositionFromScreenPosition(screenPosition);
            }

            if(smooth) // Lerp from previous position for temporal smoothing of noisy input values if desired
            {
                // Vector2.Lerp clamps t to 1, so at 60 fps each frame covers about a third of the
                // remaining distance, and below 20 fps the text snaps straight to the target.
                _rectTransform.anchoredPosition = Vector2.Lerp(_rectTransform.anchoredPosition, _targetScreenPosition, PositionSmoothing * Time.deltaTime);
            }
            else
            {
                _rectTransform.anchoredPosition = _targetScreenPosition;
            }
        }

        /// <summary>
        /// Cases are checked in order: heal, dodge, miss, any blocked damage, zero damage, then a
        /// normal hit. So a heal shows its number even when other flags are set.
        /// </summary>
        public void Initialize(InfoComponent ent, uint dmg, uint dmgBlocked, bool didDodge, bool didMiss, bool didHeal, DamageType damageType)
        {
            // Get components
            _text = gameObject.GetComponent<TMPro.TextMeshProUGUI>();
            _rectTransform = gameObject.GetComponent<RectTransform>();
            _canvasGroup = gameObject.GetComponent<CanvasGroup>();
            _uiManager = UnitySingleton<UIManager>.Instance;
            _gameManager = UnitySingleton<GameManager>.Instance;
                        
            // Store local variables
            _ent = ent;
            _isInitialized = true;

            // Create starting offset
            _timeSinceSpawn = 0;
            // With VerticalOffset 1, x is jittered between -0.5 and 0.5 so that stacked hits do
            // not overlap exactly.
            float randomOffset = Random.Range(-VerticalOffset * 0.5f, VerticalOffset * 0.5f);
            _verticalOffset = new Vector3(randomOffset, VerticalOffset, 0.0f);

            if(didHeal) {
                _text.text = $"{dmg}";
                _text.color = _healColor;
                _text.fontStyle = TMPro.FontStyles.Normal;
            }
            else if(didDodge) {
                _text.text = "Dodged";
                _text.color = _missColor;
                _text.fontStyle = TMPro.FontStyles.Normal;
            }
            else if(didMiss) {
                _text.text = "Missed";
                _text.color = _missColor;
                _text.fontStyle = TMPro.FontStyles.Normal;
            }            
            else if(dmgBlocked > 0) {
                // For example, 0 damage with 5 blocked shows "0 (5 blocked)" in the miss color;
                // with damage above 0 the text keeps its current color.
                _text.text = $"<b>{dmg}</b> <size=80%>({dmgBlocked} blocked)</size>";
                _text.fontStyle = TMPro.FontStyles.Normal;

                if(dmg == 0) {
                    _text.color = _missColor;
                }
            }
            else if (dmg == 0) {
                _text.text = $"0";
                _text.color = _missColor;
                _text.fontStyle = TMPro.FontStyles.Normal;
            }
            else {                
                _text.text = $"{dmg}";
                _text.fontStyle = TMPro.FontStyles.Bold;

                // Do a little punch
                _rectTransform.DOPunchScale(Vector3.one * 1.5f, duration: 1.0f, vibrato: 5, elasticity: 0.8f);
            }

            // Poison overrides the color of every case except heals, including Dodged and Missed.
            if(!didHeal && damageType == DamageType.Poison){
                _text.color = _poisonColor;
            }

            // Setup tweens using DOTween
            float fadeOutDelay = _lifetimeSeconds * 0.5f; // Fade out halfway through lifetime
            // With the default 3-second lifetime, the text stays opaque for 1.5 s and then fades
            // over the last 1.5 s, reaching zero when Update destroys it.
            DOTween
                .Sequence()
                .SetDelay(fadeOutDelay)
                .Append(_canvasGroup.DOFade(0.0f, _lifetimeSeconds - fadeOutDelay))
                .Play();

            // Position on screen
            UpdatePosition(smooth: false);
        }
    }
}
