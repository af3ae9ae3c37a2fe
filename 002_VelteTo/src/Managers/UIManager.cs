/*
 * Central registry for the in-game UI: it holds the window components, tracks which windows are
 * open, and spawns chat bubbles, healthbars and damage or heal text from prefabs under dedicated
 * canvases. Windows should be opened and closed through OpenWindow and CloseWindow so the open
 * list stays in step, and the Open…Window methods toggle a window by its IsOpen state. Initialize
 * caches the main canvas's RectTransform, which GetCanvasPositionFromScreenPosition needs. The
 * manager also keeps one translucent dragged copy of a UI object and runs a load-screen fade that
 * calls the caller's callbacks.
 */
using System;
using System.Collections.Generic;
using VelteTo.Attributes;
using VelteTo.Network.Packets;
using VelteTo.UI;
using VelteTo.Utility;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using VelteTo.Components;

namespace VelteTo.Managers
{
    [UnitySingleton(UnitySingletonAttribute.Type.ExistsInScene, dontDestroyOnLoad: true)]
    public class UIManager : UnitySingleton<UIManager>
    {
        #region instance variables
        [Header("Canvases")]
        [SerializeField] private Canvas _mainCanvas = null;
        [SerializeField] private Canvas _chatBubbleCanvas = null;
        /// <summary>
        /// Healthbars, damage text and heal text are parented here.
        /// </summary>
        [SerializeField] private Canvas _actionCanvas = null;
        /// <summary>
        /// Holds the clone made by SetDraggedObject.
        /// </summary>
        [SerializeField] private Canvas _draggedObjectCanvas = null;

        [Header("Prefabs")]
        [SerializeField] private GameObject _chatBubblePrefab = null;
        [SerializeField] private GameObject _healthbarPrefab = null;
        /// <summary>
        /// Used for heal text as well as damage text.
        /// </summary>
        [SerializeField] private GameObject _damageTextPrefab = null;

        [Header("Elements")]
        // windows
        [SerializeField] private CharacterUIComponent _characterUI = null;
        [SerializeField] private InventoryUIComponent _inventoryUI = null;
        [SerializeField] private MinimapUIComponent _minimapUI = null;
        [SerializeField] private CookingUIComponent _cookingUI = null;
        [SerializeField] private SkillGuideUIComponent _skillGuideUI = null;
        [SerializeField] private StatusHUDUIComponent _statusHUDUI = null;
        [SerializeField] private BarterUIComponent _barterUI = null;
        [SerializeField] private OptionsWindowUIComponent _optionsUI = null;
        [SerializeField] private InteractionMenuUIComponent _interactionUI = null;
        [SerializeField] private ChatUIComponent _chatUI = null;
        [SerializeField] private BankInventoryUIComponent _bankUI = null;
        [SerializeField] private BugReportUIComponent _bugReportUI = null;
        [SerializeField] private QuestLogUIComponent _questLogUI = null;
        [SerializeField] private MapUIComponent _mapUI = null;
        [SerializeField] private EscapeMenuUIComponent _escapeMenuUI = null;

        // overlays
        [SerializeField] private CanvasGroup _loadScreenCanvasGroup = null;
        [SerializeField] private TooltipUIComponent _tooltipUI = null;

        // chat bubbles
        private Dictionary<InfoComponent, ChatBubbleUIComponent> _chatBubbles = new Dictionary<InfoComponent, ChatBubbleUIComponent>();

        // healthbars
        private Dictionary<InfoComponent, HealthbarUIComponent> _healthbars = new Dictionary<InfoComponent, HealthbarUIComponent>();

        // overlays
        private RectTransform _canvasRectTransform = null;

        /// <summary>
        /// Each window appears at most once, because OpenWindow adds only when it is absent.
        /// </summary>
        private List<WindowUIComponent> _currentlyOpenWindows = new List<WindowUIComponent>();

        // dragging
        private GameObject _draggedObject = null;
        #endregion

        #region public properties
        public Canvas MainCanvas			=> _mainCanvas;
        public Canvas ChatBubbleCanvas		=> _chatBubbleCanvas;

        public CharacterUIComponent CharacterUI						=> _characterUI;
        public InventoryUIComponent InventoryUI						=> _inventoryUI;
        public MinimapUIComponent MinimapUI                         => _minimapUI;
        public CookingUIComponent CookingUI							=> _cookingUI;
        public SkillGuideUIComponent SkillGuideUI					=> _skillGuideUI;
        public StatusHUDUIComponent StatusHUDUI                     => _statusHUDUI;
        public BarterUIComponent BarterUI							=> _barterUI;
        public OptionsWindowUIComponent OptionsUI					=> _optionsUI;
        public InteractionMenuUIComponent InteractionUI				=> _interactionUI;
        public ChatUIComponent ChatUI								=> _chatUI;
        public BankInventoryUIComponent BankUI						=> _bankUI;
        public BugReportUIComponent BugReportUI						=> _bugReportUI;
        public QuestLogUIComponent QuestLogUI						=> _questLogUI;
        public MapUIComponent MapUI                                 => _mapUI;
        public EscapeMenuUIComponent EscapeMenuUI					=> _escapeMenuUI;
        public TooltipUIComponent TooltipUI							=> _tooltipUI;

        /// <summary>
        /// This is a read-only view of the live list, not a copy, so it changes as windows open and
        /// close.
        /// </summary>
        public IReadOnlyList<WindowUIComponent> CurrentlyOpenWindows => _currentlyOpenWindows;

        public bool IsPlayerUsingInputField { get; private set; }
        #endregion

        #region class constants
        /// <summary>
        /// A full load screen lasts 0.8 + 1.0 + 0.8 = 2.6 seconds.
        /// </summary>
        private const float LoadScreenFadeInTimeSeconds     = 0.8f;
        private const float LoadScreenFadeOutTimeSeconds    = 0.8f;
        private const float LoadScreenDelayTimeSeconds      = 1.0f;
		#endregion

		#region public methods
		public override void Initialize()
        {
            // Cached for GetCanvasPositionFromScreenPosition, which reads its sizeDelta and pivot.
            _canvasRectTransform = _mainCanvas.GetComponent<RectTransform>();
        }

        public void SetIsPlayerUsingInputField(bool val)
        {
            IsPlayerUsingInputField = val;
        }

        public void OpenWindow(WindowUIComponent window)
        {
            if (_currentlyOpenWindows.Contains(window))
            {
                Debug.LogWarning("[UIManager::OpenWindow] Window " + window.name + " is already open");
            }
            else
            {
                _currentlyOpenWindows.Add(window);
            }
            
            // Open is still called when the window is already tracked; only the list add is
            // skipped.
            window.Open();
        }

        public void CloseWindow(WindowUIComponent window)
        {
            if (!_currentlyOpenWindows.Contains(window))
            {
                Debug.LogWarning("[UIManager::CloseWindow] Window " + window.name + " was not open");
                // Untracked windows are left alone, so a window opened without OpenWindow cannot
                // be closed through here.
                return;
            }
            _currentlyOpenWindows.Remove(window);
            // The window is removed from the list before CloseRequest, so it counts as closed at
            // once.
            window.CloseRequest();
        }

        public void CloseAllOpenWindows()
        {
            // The loop iterates over a copy because CloseWindow removes entries, and changing a
            // List while enumerating it throws InvalidOperationException.
            foreach (WindowUIComponent window in new List<WindowUIComponent>(_currentlyOpenWindows))
            {
                CloseWindow(window);
            }
        }

        public void ShowLoadingScreen(Action loadScreenAction, Action loadScreenDoneAction)
        {
			Sequence loadScreen = DOTween.Sequence();
			// Order: fade to opaque over 0.8 seconds, run loadScreenAction while covered, wait 1
			// second, run loadScreenDoneAction, then fade out over 0.8 seconds. Either action may
			// be null.
			loadScreen.Append(_loadScreenCanvasGroup.DOFade(1.0f, LoadScreenFadeInTimeSeconds)).AppendCallback(() => 
            {
                loadScreenAction?.Invoke();
            }).AppendInterval(LoadScreenDelayTimeSeconds).AppendCallback(() => 
            {
                loadScreenDoneAction?.Invoke();
            }).Append(_loadScreenCanvasGroup.DOFade(0.0f, LoadScreenFadeOutTimeSeconds));
        }

        public void CreateChatBubble(string message, InfoComponent character)
        {
			GameObject chatBubbleGameObject = Instantiate(_chatBubblePrefab, Vector3.zero, Quaternion.identity);
			// worldPositionStays false makes the bubble take its placement from the canvas rather
			// than keep its world position.
			chatBubbleGameObject.transform.SetParent(_chatBubbleCanvas.transform, false);

            ChatBubbleUIComponent chatBubble = chatBubbleGameObject.GetComponent<ChatBubbleUIComponent>();
            chatBubble.Initialize(message, character);

            if (_chatBubbles.ContainsKey(character))
            {
                // Unity's overloaded null check also catches a bubble that has already been
                // destroyed, and Destroy is then skipped.
                if (_chatBubbles[character] != null)
                {
					_chatBubbles[character].Destroy();
				}

                // The new bubble is created before the old one is destroyed, so each character has
                // at most one tracked bubble.
                _chatBubbles[character] = chatBubble;
            }
            else
            {
                _chatBubbles.Add(character, chatBubble);
            }
        }

        public void CreateHealthbar(InfoComponent character)
        {
            bool healthbarExists = _healthbars.ContainsKey(character);
            // An existing live healthbar is refreshed instead of being duplicated. An entry whose
            // component was destroyed falls through, and a new bar replaces it.
            if (healthbarExists && _healthbars[character] != null)
            {
				_healthbars[character].Refresh();
                return;
            }

            GameObject healthbarGameObject = Instantiate(_healthbarPrefab, Vector3.zero, Quaternion.identity);
            healthbarGameObject.transform.SetParent(_actionCanvas.transform, false);

            HealthbarUIComponent healthbar = healthbarGameObject.GetComponent<HealthbarUIComponent>();
            healthbar.Initialize(character);

            if (healthbarExists)
            {
                _healthbars[character] = healthbar;
            }
            else
            {
				_healthbars.Add(character, healthbar);
			}
        }

        public void CreateDamageText(InfoComponent ent, uint dmg, uint dmgBlocked, bool didDodge, bool didMiss, DamageType damageType)
        {
            GameObject dmgTextGO = Instantiate(_damageTextPrefab, Vector3.zero, Quaternion.identity);
            dmgTextGO.transform.SetParent(_actionCanvas.transform, false);
            // The only flag that differs from CreateHealText is the sixth argument, false here and
            // true there.
            dmgTextGO.GetComponent<DamageTextUIComponent>().Initialize(ent, dmg, dmgBlocked, didDodge, didMiss, false, damageType);
        }

        public void CreateHealText(InfoComponent ent, uint amount)
        {
			GameObject healTextGO = Instantiate(_damageTextPrefab, Vector3.zero, Quaternion.identity);
			healTextGO.transform.SetParent(_actionCanvas.transform, false);
			// Heals reuse the damage-text prefab with nothing blocked, no dodge or miss, and
			// DamageType.None.
			healTextGO.GetComponent<DamageTextUIComponent>().Initialize(ent, amount, 0, false, false, true, DamageType.None);
		}

        public Vector2 GetCanvasPositionFromScreenPosition(Vector2 screenPosition)
        {
            Vector2 viewportPos = GameManager.Instance.MainCamera.ScreenToViewportPoint(screenPosition);

            // The result is relative to the canvas pivot. Example: with sizeDelta (1920, 1080),
            // pivot (0.5, 0.5) and viewport (0.5, 0.5), the offset is (-960, -540) plus (960,
            // 540), giving (0, 0).
            Vector2 adjustor = -(_canvasRectTransform.sizeDelta * _canvasRectTransform.pivot);
            Vector2 adjusted = (viewportPos * _canvasRectTransform.sizeDelta);
            return adjustor + adjusted;
        }

        public void SetDraggedObject(GameObject draggedObject)
        {
            // Any earlier drag copy is destroyed first, so at most one exists.
            ClearDraggedObject();
            _draggedObject = Instantiate(draggedObject, draggedObject.transform.position, draggedObject.transform.rotation);
            // The source's size is copied explicitly onto the clone.
            _draggedObject.GetComponent<RectTransform>().sizeDelta = draggedObject.GetComponent<RectTransform>().sizeDelta;
            // Reparenting with worldPositionStays true keeps the clone where the source sits on
            // screen, and the scale is then reset to one.
            _draggedObject.transform.SetParent(_draggedObjectCanvas.transform, true);
            _draggedObject.transform.localScale = Vector3.one;
            CanvasGroup canvasGroup = _draggedObject.GetComponent<CanvasGroup>();
            // Turning off raycast blocking lets pointer events reach the UI under the copy, such
            // as drop targets. The source needs a CanvasGroup and a RectTransform.
            canvasGroup.blocksRaycasts = false;
            canvasGroup.alpha = 0.75f;
        }

        public void ClearDraggedObject()
        {
            if (_draggedObject != null)
            {
                Destroy(_draggedObject);
                _draggedObject = null;
            }
        }

        public void MoveDraggedObject(Vector2 delta)
        {
            // Requires a copy made by SetDraggedObject. The delta is added to the world position.
            _draggedObject.transform.position += new Vector3(delta.x, delta.y);
        }

        /// <summary>
        /// Like the other Open…Window methods below, this toggles: it opens the window when closed
        /// and closes it when open.
        /// </summary>
        public void OpenSkillGuideWindow()
        {
            if (!_skillGuideUI.IsOpen)
            {
                OpenWindow(_skillGuideUI);
            }
            else
            {
                CloseWindow(_skillGuideUI);
            }
        }

        public void OpenInventoryWindow()
        {
            if (!_inventoryUI.IsOpen)
            {
				OpenWindow(_inventoryUI);
			}
            else
            {
				CloseWindow(_inventoryUI);
			}
        }

        public void OpenCharacterWindow()
        {
            if (!_characterUI.IsOpen)
            {
                OpenWindow(_characterUI);
            }
            else
            {
                CloseWindow(_characterUI);
            }
        }

        public void OpenBarterWindow()
        {
            if (!_barterUI.IsOpen)
            {
				OpenWindow(_barterUI);
			}
            else
            {
				CloseWindow(_barterUI);
			}
        }

        public void OpenOptionsWindow()
        {
            if (!_optionsUI.IsOpen)
            {
				OpenWindow(_optionsUI);
			}
            else
            {
				CloseWindow(_optionsUI);
			}
        }

        public void OpenBugReportWindow()
        {
            if (!_bugReportUI.IsOpen)
            {
                OpenWindow(_bugReportUI);
            }
            else
            {
                CloseWindow(_bugReportUI);
            }
        }

        public void OpenQuestLogWindow()
        {
            if (!_questLogUI.IsOpen)
            {
                OpenWindow(_questLogUI);
            }
            else
            {
                CloseWindow(_questLogUI);
            }
        }

        public void OpenMapWindow()
        {
            if (!_mapUI.IsOpen)
            {
                OpenWindow(_mapUI);
            }
            else
            {
                CloseWindow(_mapUI);
            }
        }

        public void HandleSkillGuideClosePacket(NetworkPacket pckt)
        {
            // If the window was not opened through OpenWindow, this only logs a warning.
            CloseWindow(_skillGuideUI);
        }

        public void HandleSkillGuideOpenPacket(NetworkPacket pckt)
        {
            SkillGuideOpenPacket packet = (SkillGuideOpenPacket)pckt;
            // Only updates the content; it does not open the window.
            _skillGuideUI.UpdateContent(packet.Skill, packet.Level, packet.Experience, packet.Content);
        }

        public void HandleMapOpenPacket(NetworkPacket pckt)
        {
            // If the map is already open, this warns and calls Open on it again.
            OpenWindow(_mapUI);
        }
        #endregion
    }
}
