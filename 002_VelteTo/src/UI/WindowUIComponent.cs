/*
 * Base of the game's windows, which the UIManager opens and closes. A closed window stays active,
 * so that its listeners keep working, and is hidden through its CanvasGroup. Its close button asks
 * the UIManager to close it, and the player can drag it by the pointer while dragging is enabled.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VelteTo.Managers;
using VelteTo.Utility;

namespace VelteTo.UI
{
    public abstract class WindowUIComponent : MonoBehaviour, IDropHandler, IDragHandler
    {
        [SerializeField] protected TextMeshProUGUI _titleText;
        [SerializeField] protected Button _closeButton;
        [SerializeField] protected bool _isDraggingEnabled = true;

        private CanvasGroup _canvasGroup;

        public RectTransform RectTransform { get; private set; }
        public bool IsOpen { get; private set; }

        protected virtual void Awake()
        {
            RectTransform = GetComponent<RectTransform>();
            _canvasGroup = GetComponent<CanvasGroup>();
            if (_canvasGroup == null)
            {
                _canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }

            if (_closeButton != null)
            {
                _closeButton.onClick.AddListener(() => UnitySingleton<UIManager>.Instance.CloseWindow(this));
            }

            SetShown(IsOpen);
        }

        public virtual void Open()
        {
            IsOpen = true;
            SetShown(true);
            transform.SetAsLastSibling();
        }

        public virtual void Close()
        {
            IsOpen = false;
            SetShown(false);
        }

        /// <summary>Closes the window as the window itself requires (telling the server where a station is in use).</summary>
        public abstract void CloseRequest();

        public abstract void OnDrop(PointerEventData eventData);

        public void OnDrag(PointerEventData eventData)
        {
            if (_isDraggingEnabled)
            {
                RectTransform.anchoredPosition += eventData.delta;
            }
        }

        private void SetShown(bool shown)
        {
            _canvasGroup.alpha = shown ? 1f : 0f;
            _canvasGroup.interactable = shown;
            _canvasGroup.blocksRaycasts = shown;
        }
    }
}
