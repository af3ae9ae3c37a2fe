/*
 * Adds a hover tooltip to a UI element. On pointer enter it asks GetTooltipString for text and
 * shows it through the UIManager's tooltip. The tooltip is hidden on pointer exit, when the
 * element is disabled, or when IsEnabled is turned off. With ShouldUpdateEveryOtherFrame set, the
 * text is fetched again on alternate frames while hovered.
 */
using VelteTo.Managers;
using VelteTo.Utility;
using UnityEngine;
using UnityEngine.EventSystems;

namespace VelteTo.UI
{
    public class HoverTooltipUIComponent : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public delegate string GetTooltipStringCallback();

        public bool IsEnabled { get; set; } = true;
        public bool ShouldUpdateEveryOtherFrame { get; set; } = false;

        /// <summary>
        /// Must be assigned for a tooltip to appear; null or blank text shows nothing.
        /// </summary>
        public GetTooltipStringCallback GetTooltipString { get; set; } = null!;

        private UIManager _uiManager = null!;
        private bool _isHovered = false;
        private bool _didUpdateLastFrame = false;

        private void Start()
        {
            _uiManager = UnitySingleton<UIManager>.Instance;
        }

        private void Update()
        {
            // Turning IsEnabled off while the tooltip is showing hides it on the next Update.
            if (!IsEnabled)
            {
                if (_isHovered)
                {
                    _uiManager.TooltipUI.Hide(gameObject);
                    _isHovered = false;
                }

                return;
            }

            // The flag alternates: one frame refreshes the text and sets it, the next frame clears
            // it. With the option on, the content updates on frames 1, 3, 5 and so on of the
            // hover.
            if(_isHovered && ShouldUpdateEveryOtherFrame && !_didUpdateLastFrame)
            {
                _didUpdateLastFrame = true;
                _uiManager.TooltipUI.UpdateContent(gameObject, GetTooltipString());
                return;
            }
            _didUpdateLastFrame = false;
        }

        /// <summary>
        /// Hides the tooltip when the element is deactivated while hovered, so it is not left
        /// showing for a hidden element.
        /// </summary>
        private void OnDisable()
        {
            if (_isHovered)
            {
                _uiManager.TooltipUI.Hide(gameObject);
                _isHovered = false;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!IsEnabled)
                return;

            if (GetTooltipString == null)
                return;

            string tooltip = GetTooltipString();
            if (string.IsNullOrWhiteSpace(tooltip))
                return;

            _uiManager.TooltipUI.Show(gameObject, tooltip);
            _isHovered = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (!IsEnabled)
                return;

            _uiManager.TooltipUI.Hide(gameObject);
            _isHovered = false;
        }
    }
}
