/*
 * Swaps an Image's sprite and tint on pointer down, up, enter and exit, and tracks one of four
 * states so that hovering does not replace a toggled look. Each sprite field is optional and
 * leaves the current sprite in place when unset, while the matching color is always applied. When
 * a CanvasGroup on the same object is not interactable, down, up and enter are ignored, but exit
 * still resets a clicked or hovered look.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VelteTo.Resources;

namespace VelteTo.UI
{
    public class ButtonTransitionUIComponent : MonoBehaviour, 
        IPointerDownHandler, IPointerUpHandler, 
        IPointerEnterHandler, IPointerExitHandler
    {
        public bool IsToggleable
        {
            get
            {
                return _isToggleable;
            }
            set
            {
                _isToggleable = value;
            }
        }

        [SerializeField] private Sprite _normalSprite = null;
        [SerializeField] private Sprite _toggledSprite = null;
        [SerializeField] private Sprite _clickedSprite = null;
        [SerializeField] private Sprite _hoveredSprite = null;

        [SerializeField] private Color _normalColor  = Color.white;
        [SerializeField] private Color _toggledColor = Color.blue;
        [SerializeField] private Color _clickedColor = Color.cyan;
        [SerializeField] private Color _hoveredColor = Color.gray;

        [SerializeField] private bool _isToggleable = false;
        [SerializeField] private AudioEvent _clickAudioEvent = null;

        private Image _image = null;

        private State        _state;
        private CanvasGroup  _canvasGroup;

        private void Awake()
        {
            // Caches both components and starts in Normal. The Image must be on the same object,
            // while the CanvasGroup may be absent.
            _canvasGroup = GetComponent<CanvasGroup>();
            _image = GetComponent<Image>();

            _state = State.Normal;
            if (_normalSprite)
                _image.sprite = _normalSprite;
            _image.color = _normalColor;
        }

        private void OnDisable()
        {
            // Resetting on disable means a hover, press or toggled look does not come back when
            // the object is enabled again.
            _state = State.Normal;
            if (_normalSprite)
                _image.sprite = _normalSprite;
            _image.color = _normalColor;
        }

        public void Toggle(bool state)
        {
            // Toggle(true) on a button that isn't toggleable falls through to the normal look, so
            // only a toggleable button can reach Toggled.
            if (_isToggleable && state)
            {
                if (_toggledSprite)
                    _image.sprite = _toggledSprite;
                _image.color = _toggledColor;
                _state = State.Toggled;
            }
            else
            {
                if (_normalSprite)
                    _image.sprite = _normalSprite;
                _image.color = _normalColor;
                _state = State.Normal;
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (_canvasGroup != null && !_canvasGroup.interactable)
                return;

            // Pressing overrides even the Toggled state, and the release that follows returns to
            // Normal, so a toggled button needs another Toggle(true) to look toggled again.
            _state = State.Clicked;
            if (_clickedSprite)
                _image.sprite = _clickedSprite;
            _image.color = _clickedColor;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (_canvasGroup != null && !_canvasGroup.interactable)
                return;

            // The click sound plays on release, and only when the CanvasGroup check passes.
            _clickAudioEvent?.Play();

            _state = State.Normal;
            if (_normalSprite)
                _image.sprite = _normalSprite;
            _image.color = _normalColor;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_canvasGroup != null && !_canvasGroup.interactable)
                return;

            // A toggled button keeps its toggled look while the pointer is over it.
            if (_state != State.Toggled)
            {
                _state = State.Hovered;
                if (_hoveredSprite)
                    _image.sprite = _hoveredSprite;
                _image.color = _hoveredColor;
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Exit leaves the Toggled and Normal states unchanged.
            if (_state == State.Clicked || _state == State.Hovered)
            {
                _state = State.Normal;
                if (_normalSprite)
                    _image.sprite = _normalSprite;
                _image.color = _normalColor;
            }
        }

        private enum State
        {
            Normal,
            Hovered,
            Clicked,
            Toggled,
        }
    }
}
