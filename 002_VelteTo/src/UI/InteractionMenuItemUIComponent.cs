/*
 * A single entry of the interaction menu. It tints its background by mouse state and forwards
 * hover, exit, click and quantity events to callbacks set by its owner. A click counts only when
 * the left button is pressed on the item and released without the pointer leaving it in between,
 * because leaving resets the state. Setup fills in the text and an optional icon, and records
 * whether the action needs a quantity and its maximum. The chosen quantity arrives from outside
 * through OnQuantityInputClick.
 */
using VelteTo.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace VelteTo.UI
{
    public class InteractionMenuItemUIComponent : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
    {
        public enum MouseState
        {
            None = 0,
            Hovered = 1,
            Clicked = 2,
        }

        public delegate void OnMouseEnter();
        public delegate void OnMouseExit();
        public delegate void OnMouseClick();
        public delegate void OnMouseClickQuantityInput(uint quantity);

        [SerializeField] private TextMeshProUGUI _text = null!;
        [SerializeField] private Image _iconImage = null!;
        [SerializeField] private Color _hoverColor = new Color(1f, 1f, 1f, 0.2f);
        [SerializeField] private Color _clickColor = new Color(1f, 1f, 1f, 0.1f);
        [SerializeField] private Color _normalColor = new Color(1f, 1f, 1f, 0f);

        private Image _bgImage = null!;

        private MouseState _state;
        /// <summary>
        /// Setting the state also sets the background colour, mapping None, Hovered and Clicked to
        /// their serialized colours.
        /// </summary>
        public MouseState State 
        { 
            get { return _state; } 
            set
            {
                _state = value;

                // The background image is fetched in Start, so a state set before then is only
                // stored.
                if(_bgImage != null)
                {
                    if (_state == MouseState.None)
                        _bgImage.color = _normalColor;
                    else if (_state == MouseState.Hovered)
                        _bgImage.color = _hoverColor;
                    else if (_state == MouseState.Clicked)
                        _bgImage.color = _clickColor;
                }
            }
        }

        /// <summary>
        /// Each slot holds one callback, so a Set call replaces the previous one. Empty slots are
        /// skipped when invoked.
        /// </summary>
        private OnMouseEnter _onMouseEnter;
        private OnMouseExit _onMouseExit;
        private OnMouseClick _onMouseClick;
        private OnMouseClickQuantityInput _onMouseClickQuantityInput;

        public bool IsQuantityInputRequired { get; private set; }
        public uint MaxQuantityInput { get; private set; }
        public RectTransform RectTransform { get; private set; } = null!;
        public string Text { get { return _text.text; } }

        private void Start()
        {
            RectTransform = gameObject.GetComponent<RectTransform>();
            _bgImage = gameObject.GetComponent<Image>();

            // Applies the normal colour now that the background image is known.
            State = MouseState.None;
        }

        /// <summary>
        /// Resetting to None means a re-enabled item does not keep a hover or click tint.
        /// </summary>
        private void OnDisable()
        {
            State = MouseState.None;
        }

        /// <summary>
        /// Only the left button arms a click; other buttons leave the state unchanged.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
                State = MouseState.Clicked;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            State = MouseState.Hovered;
            _onMouseEnter?.Invoke();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            State = MouseState.None;
            _onMouseExit?.Invoke();
        }

        /// <summary>
        /// The click callback runs only if the state is still Clicked (pressed here and not exited
        /// since) and the left button was released. The state returns to None in every case.
        /// </summary>
        public void OnPointerUp(PointerEventData eventData)
        {
            if (State == MouseState.Clicked && eventData.button == PointerEventData.InputButton.Left)
                _onMouseClick?.Invoke();
            State = MouseState.None;
        }

        /// <summary>
        /// Passes on a quantity chosen elsewhere to the quantity callback.
        /// </summary>
        public void OnQuantityInputClick(uint quantity)
        {
            _onMouseClickQuantityInput?.Invoke(quantity);
        }

        /// <summary>
        /// A null sprite hides the icon object, and items without an icon image skip the icon step.
        /// The maximum quantity defaults to 0 when it is not given.
        /// </summary>
        public void Setup(string text, Sprite? iconSprite, bool isQuantityInputRequired, uint maxQuantityInput = 0)
        {
            _text.text = text;

            if(_iconImage != null)
            {
                if (iconSprite != null)
                {
                    _iconImage.sprite = iconSprite;
                    _iconImage.gameObject.SetActive(true);
                }
                else
                    _iconImage.gameObject.SetActive(false);
            }

            IsQuantityInputRequired = isQuantityInputRequired;
            MaxQuantityInput = maxQuantityInput;
        }

        public void SetOnMouseEnter(OnMouseEnter onMouseEnter)
        {
            _onMouseEnter = onMouseEnter;
        }

        public void SetOnMouseExit(OnMouseExit onMouseExit)
        {
            _onMouseExit = onMouseExit;
        }

        public void SetOnClick(OnMouseClick onMouseClick)
        {
            _onMouseClick = onMouseClick;
        }

        public void SetOnQuantityInputClick(OnMouseClickQuantityInput onMouseClickQuantityInput)
        {
            _onMouseClickQuantityInput = onMouseClickQuantityInput;
        }
    }
}
