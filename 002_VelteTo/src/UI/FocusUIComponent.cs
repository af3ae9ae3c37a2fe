/*
 * Shows a cursor-following label that names the entity under the pointer, and forwards requests to
 * open and close the interaction menu. Start subscribes to four EventManager events, and OnDestroy
 * removes them using the returned GUIDs. OnBeginFocus builds the label from the first focused
 * entity, its first interaction and the count of the others, then activates the object. LateUpdate
 * keeps the label at the mouse position plus an offset, and hides it once the focused entity
 * reference is gone.
 */
using System.Linq;
using VelteTo.Components;
using VelteTo.Events;
using VelteTo.Managers;
using VelteTo.Utility;
using TMPro;
using UnityEngine;

namespace VelteTo.UI
{
    public class FocusUIComponent : MonoBehaviour
    {
        [SerializeField] private Vector2 _offset = new Vector2(0f, 0f);
        [SerializeField] private RectTransform _interactionsMenuTransform = null!;

        /// <summary>
        /// The tooltip is suppressed for the entity that is currently focused in this interaction
        /// menu.
        /// </summary>
        [SerializeField] private InteractionMenuUIComponent _interactionMenu = null!;

        private TextMeshProUGUI _text = null!;
        private RectTransform _rectTransform = null!;
        private NetworkEntityComponent? _focusedEnt;

        private UIManager _uiManager = null!;

        /// <summary>
        /// Handles returned by AddEventListener, kept so that OnDestroy removes exactly these
        /// listeners.
        /// </summary>
        private System.Guid _beginFocusEventListenerGuid;
        private System.Guid _endFocusEventListenerGuid;
        private System.Guid _openInteractionMenuEventListenerGuid;
        private System.Guid _closeInteractionMenuEventListenerGuid;

        private void Awake()
        {
            _text = GetComponent<TextMeshProUGUI>();
            _rectTransform = GetComponent<RectTransform>();
        }

        private void Start()
        {
            EventManager eventManager = UnitySingleton<EventManager>.Instance;
            _beginFocusEventListenerGuid = eventManager.AddEventListener<BeginFocusEvent>(OnBeginFocus);
            _endFocusEventListenerGuid = eventManager.AddEventListener<EndFocusEvent>(OnEndFocus);
            _openInteractionMenuEventListenerGuid = eventManager.AddEventListener<OpenInteractionMenuEvent>(OnOpenInteractionMenu);
            _closeInteractionMenuEventListenerGuid = eventManager.AddEventListener<CloseInteractionMenuEvent>(OnCloseInteractionMenu);

            _uiManager = UnitySingleton<UIManager>.Instance;

            // The object is hidden only after subscribing, so the handlers still receive events
            // and OnBeginFocus can reactivate it.
            gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            // Removal is skipped when the manager no longer exists.
            if (UnitySingleton<EventManager>.InstanceExists)
            {
                UnitySingleton<EventManager>.Instance.RemoveEventListener<BeginFocusEvent>(_beginFocusEventListenerGuid);
                UnitySingleton<EventManager>.Instance.RemoveEventListener<EndFocusEvent>(_endFocusEventListenerGuid);
                UnitySingleton<EventManager>.Instance.RemoveEventListener<OpenInteractionMenuEvent>(_openInteractionMenuEventListenerGuid);
                UnitySingleton<EventManager>.Instance.RemoveEventListener<CloseInteractionMenuEvent>(_closeInteractionMenuEventListenerGuid);
            }
        }

        /// <summary>
        /// Runs only while the label is active. If the focused entity becomes null while the label
        /// is shown, the label is hidden through the same path as an end-of-focus event.
        /// </summary>
        private void LateUpdate()
        {
            if (_focusedEnt != null)
            {
                Vector2 pos = _uiManager.GetCanvasPositionFromScreenPosition(Input.mousePosition + (Vector3)_offset);
                _rectTransform.anchoredPosition = pos;
            }
            else if (gameObject.activeSelf)
            {
                OnEndFocus(new EndFocusEvent());
            }
        }

        private void OnBeginFocus(BeginFocusEvent e)
        {
            // Only the first focused entity is described; any others only add to the count in the
            // label.
            NetworkEntityComponent? ent = e.FocusedEnts.FirstOrDefault();
            if (ent == null)
                return;
            
            if (ent.Info == null) // Ignore entities w/o an info component
                return;

            // If this ent is already the one that we're interacting with in an interaction menu, don't show tooltip
            if (_interactionMenu.FocusedEnt == ent || _focusedEnt == ent)
                return;

            _focusedEnt = ent;

            // With at least one interaction, the label shows the first interaction's friendly name
            // in smaller text, followed by the entity name in bold.
            if (_focusedEnt.Interactable != null && _focusedEnt.Interactable.Interactions.Count > 0)
            {
                InteractionType interactionType = _focusedEnt.Interactable.Interactions[0];
                _text.text = "<size=90%>" + interactionType.ToFriendlyString() + "</size> <b>" + _focusedEnt.Info.Name + "</b>";

                // The count leaves out the described entity. Three focused entities give "(2 other
                // things here)", two give "(1 other thing here)", and one adds nothing.
                if (e.FocusedEnts.Count > 2)
                    _text.text += string.Format("\n<size=90%>({0} other things here)</size>", e.FocusedEnts.Count - 1);
                else if (e.FocusedEnts.Count == 2)
                    _text.text += string.Format("\n<size=90%>({0} other thing here)</size>", e.FocusedEnts.Count - 1);
            }
            else
            {
                _text.text = _focusedEnt.Info.Name;
            }

            // The class title is added only when exactly one entity is focused and it has a class
            // with a non-blank title.
            if (e.FocusedEnts.Count == 1 && ent.Class != null && !string.IsNullOrWhiteSpace(ent.Class.ClassStats.ClassTitle))
            {
                _text.text += " (<smallcaps>" + ent.Class.ClassStats.ClassTitle + "</smallcaps>)";
            }

            gameObject.SetActive(true);
        }

        /// <summary>
        /// Forgetting the entity lets a later BeginFocus for the same entity show the label again,
        /// since OnBeginFocus skips only the entity that is already focused.
        /// </summary>
        private void OnEndFocus(EndFocusEvent e)
        {
            _text.text = null;
            gameObject.SetActive(false);
            _focusedEnt = null;
        }

        /// <summary>
        /// A list of entities takes precedence over a position. When neither is set, nothing opens.
        /// </summary>
        private void OnOpenInteractionMenu(OpenInteractionMenuEvent e)
        {
            if (e.FocusedEnts != null)
                _interactionMenu.Open(e.FocusedEnts);
            else if (e.FocusedPosition != null)
                _interactionMenu.Open(e.FocusedPosition.Value);
        }

        private void OnCloseInteractionMenu(CloseInteractionMenuEvent e)
        {
            _interactionMenu.Close();
        }
    }
}
