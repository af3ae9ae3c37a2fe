/*
 * A clickable dialog response that recolors itself from pointer state each frame and, when a press
 * ends, reports its index and text to its host dialog, unless the host is busy. Init must run
 * before the first Update, because Update reads the host.
 */
using VelteTo.Utility;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VelteTo.Managers;
using VelteTo.Network.Packets;

namespace VelteTo.UI {
    public class DialogOptionUIComponent : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler {
        [SerializeField] TMPro.TextMeshProUGUI _lineText;
        [SerializeField] UnityEngine.UI.Image _bgImage;

        [Header("Colors")]
        [SerializeField] Color _inactiveColor = Color.gray;
        [SerializeField] Color _normalColor;
        [SerializeField] Color _hoveredColor;
        [SerializeField] Color _clickedColor;

        private bool _isMouseOver;
        private bool _isMouseDown;

        private string _line;
        private byte _idx;

        private DialogUIComponent _host;

        /// <summary>
        /// Priority is busy, then pressed, then hovered, then normal, so a busy host greys out
        /// every option whatever the pointer does.
        /// </summary>
        private void Update() {
            if (_host.IsBusy) {
                _lineText.color = _inactiveColor;
                return;
            }
            if (_isMouseDown) {
                _lineText.color = _clickedColor;
                return;
            }
            if (_isMouseOver) {
                _lineText.color = _hoveredColor;
                return;
            }
            _lineText.color = _normalColor;
        }

        /// <summary>
        /// Resets pointer state so a pooled or re-enabled option does not come back stuck as
        /// hovered or pressed.
        /// </summary>
        private void OnDisable() {
            _idx = 0;
            _isMouseOver = false;
            _isMouseDown = false;
            _lineText.color = _normalColor;
        }

        public void Init(string line, DialogUIComponent host, byte idx) {
            // Starts in the inactive color until the next Update picks the color from the current
            // state.
            _lineText.color = _inactiveColor;
            _lineText.text = line;
            _line = line;
            _host = host;
            _idx = idx;
        }

        public void OnPointerDown(PointerEventData eventData) { _isMouseDown = true; }
        public void OnPointerEnter(PointerEventData eventData) { _isMouseOver = true; }
        public void OnPointerExit(PointerEventData eventData) { _isMouseOver = false; }
        /// <summary>
        /// Fires only if the press began on this option; a release while the host is busy clears
        /// the press without sending a response.
        /// </summary>
        public void OnPointerUp(PointerEventData eventData) {
            if (_isMouseDown) {
                _isMouseDown = false;

                if (_host.IsBusy) {
                    return;
                }
                _host.OnClickDialogResponse(_idx, _line);
            }
        }

        public delegate void OnClickCallback();
    }
}
