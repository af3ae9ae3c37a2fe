/*
 * Displays in-game chat. OnChatMessage receives each ChatMessageEvent from the EventManager and
 * formats it as TextMeshPro rich text. AddMessage stores the formatted string and, while the
 * object is active, AddMessageObject creates a text object for it. Tab buttons swap the set of
 * visible channels. After idle time the panel fades out. Each frame, Update handles the "Chat"
 * button, the loss of input focus and dialog visibility, and SendChat passes typed text to the
 * NetworkManager. The listener is registered only in Start, so events raised before Start are not
 * received.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using VelteTo.Events;
using VelteTo.Managers;
using VelteTo.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace VelteTo.UI
{
    public class ChatUIComponent : MonoBehaviour
    {
        public GameObject messageTextPrefab;
        public RectTransform contentRect;
        public CanvasGroup contentCanvas;
        public TMP_InputField inputField;
        public TMP_Text placeholderText;
        public CanvasGroup inputCanvas;
        public List<ChatChannel> channels = new List<ChatChannel>();
        public bool isHideEnabled = true;
        /// <summary>
        /// Seconds since the last activity recorded in m_hideTimer before Update fades the panel
        /// out.
        /// </summary>
        public float hideTimeSeconds = 15f;
        public int maxMessages = 64;
        public bool IsChatInputEnabled { get; set; } = true;
        public bool IsChatInputOpen { get; private set; }
        /// <summary>
        /// Keeps every formatted message and never trims it. Start rebuilds the on-screen list from
        /// it.
        /// </summary>
        private List<string> _messages = new List<string>();
        private CanvasGroup _canvasGroup;
        private NetworkManager _networkManager;
        private DialogManager _dialogManager;
        /// <summary>
        /// Holds on-screen messages with their channels, oldest first. Channel filtering reads it,
        /// and eviction removes its first entry.
        /// </summary>
        private List<(ChatChannel, TextMeshProUGUI)> m_messageTexts = new List<(ChatChannel, TextMeshProUGUI)>();
        /// <summary>
        /// Holds the Time.time of the last activity, not a countdown. Update compares elapsed time
        /// against hideTimeSeconds.
        /// </summary>
        private float m_hideTimer;
        private bool m_isHidden;
        private string m_defaultPlaceholderText;
        /// <summary>
        /// Shout mode stays on across sends until "/say " is typed or sent.
        /// </summary>
        private bool m_isGlobalChatToggled;
        /// <summary>
        /// Limits the input field and is checked again in SendChat.
        /// </summary>
        private const int InputCharacterLimit = 100;
        private const string ServerMessageColorStr = "#fee761";
        private const string PlayerUsernameColorStr = "#2ce8f5";

        public void OnScrollValueChanged(Vector2 value)
        {
            m_hideTimer = Time.time;
        }

        /// <summary>
        /// Typing exactly "/shout " switches to shout mode and empties the field, since
        /// Substring(7) of a 7-character string is "". In shout mode, "/say " switches back the
        /// same way. Any other text is left alone.
        /// </summary>
        public void OnInputFieldValueChanged(string value)
        {
            if (m_isGlobalChatToggled)
            {
                if (value == "/say ")
                {
                    inputField.text = value.Substring(5);
                    m_isGlobalChatToggled = false;
                }
            }
            else if (value == "/shout ")
            {
                inputField.text = value.Substring(7);
                m_isGlobalChatToggled = true;
            }
        }
        [SerializeField] private Color _deselectedTabColor = Color.black;
        [SerializeField] private Color _selectedTabColor = Color.green;
        /// <summary>
        /// Messages that arrive while the object is inactive go only into _messages, and their text
        /// objects are created when Start restores the list.
        /// </summary>
        public void AddMessage(ChatChannel channel, string message)
        {
            _messages.Add(message);
            if (gameObject.activeSelf) AddMessageObject(channel, message);
        }

        [SerializeField] private TextMeshProUGUI _allTabButtonText;
        [SerializeField] private TextMeshProUGUI _chatTabButtonText;
        [SerializeField] private TextMeshProUGUI _systemTabButtonText;
        [SerializeField] private TextMeshProUGUI _combatTabButtonText;
        [SerializeField] private TextMeshProUGUI _channelIndicatorText;
        public void SetChatTabAll()
        {
            _allTabButtonText.fontStyle = FontStyles.Bold;
            _chatTabButtonText.fontStyle = FontStyles.Normal;
            _systemTabButtonText.fontStyle = FontStyles.Normal;
            _combatTabButtonText.fontStyle = FontStyles.Normal;
            _allTabButtonText.color = _selectedTabColor;
            _chatTabButtonText.color = _deselectedTabColor;
            _systemTabButtonText.color = _deselectedTabColor;
            _combatTabButtonText.color = _deselectedTabColor;
            // ChatChannel.All is a channel of its own, used for shouts, alongside the others
            // listed here.
            var newChannelsSet = new List<ChatChannel>() { { ChatChannel.All }, { ChatChannel.Combat }, { ChatChannel.Party }, { ChatChannel.Global }, { ChatChannel.System } };
            SetChatChannels(newChannelsSet);
        }

        public void SetChatTabChat()
        {
            _allTabButtonText.fontStyle = FontStyles.Normal;
            _chatTabButtonText.fontStyle = FontStyles.Bold;
            _systemTabButtonText.fontStyle = FontStyles.Normal;
            _combatTabButtonText.fontStyle = FontStyles.Normal;
            _allTabButtonText.color = _deselectedTabColor;
            _chatTabButtonText.color = _selectedTabColor;
            _systemTabButtonText.color = _deselectedTabColor;
            _combatTabButtonText.color = _deselectedTabColor;
            var newChannelsSet = new List<ChatChannel>() { { ChatChannel.All }, { ChatChannel.Party }, { ChatChannel.Global } };
            SetChatChannels(newChannelsSet);
        }
        public void SetChatTabSystem()
        {
            _allTabButtonText.fontStyle = FontStyles.Normal;
            _chatTabButtonText.fontStyle = FontStyles.Normal;
            _systemTabButtonText.fontStyle = FontStyles.Bold;
            _combatTabButtonText.fontStyle = FontStyles.Normal;
            _allTabButtonText.color = _deselectedTabColor;
            _chatTabButtonText.color = _deselectedTabColor;
            _systemTabButtonText.color = _selectedTabColor;
            _combatTabButtonText.color = _deselectedTabColor;
            var newChannelsSet = new List<ChatChannel>() { { ChatChannel.System } };
            SetChatChannels(newChannelsSet);
        }
        public void SetChatTabCombat()
        {
            _allTabButtonText.fontStyle = FontStyles.Normal;
            _chatTabButtonText.fontStyle = FontStyles.Normal;
            _systemTabButtonText.fontStyle = FontStyles.Normal;
            _combatTabButtonText.fontStyle = FontStyles.Bold;
            _allTabButtonText.color = _deselectedTabColor;
            _chatTabButtonText.color = _deselectedTabColor;
            _systemTabButtonText.color = _deselectedTabColor;
            _combatTabButtonText.color = _selectedTabColor;
            var newChannelsSet = new List<ChatChannel>() { { ChatChannel.Combat} };
            SetChatChannels(newChannelsSet);
        }

        /// <summary>
        /// Replaces the list that AddMessageObject also checks for new messages. Existing objects
        /// are shown or hidden to match, and ShowContent counts the switch as activity.
        /// </summary>
        private void SetChatChannels(List<ChatChannel> newChannels)
        {
            channels = newChannels;

            foreach (var (channel, message) in m_messageTexts)
            {
                message.gameObject.SetActive(channels.Contains(channel));
            }

            ShowContent();
        }

        /// <summary>
        /// Builds the message body first, then inserts prefixes at index 0. The last prefix
        /// inserted ends up first, so a party message from a player reads "[HH:mm] [Party] name:
        /// text". System messages get no timestamp.
        /// </summary>
        private void OnChatMessage(ChatMessageEvent e)
        {
            string finalMessage;

            // A message without a sender is treated as a server message and is not escaped, so any
            // tags it contains still render.
            if (string.IsNullOrEmpty(e.SenderUsername))
            {
                //surround message with color tags
                finalMessage = $"<color={ServerMessageColorStr}>{e.Message}</color>";
            }
            else
            {
                finalMessage = $"<color={PlayerUsernameColorStr}><b>{EscapeRichText(e.SenderUsername)}:</b></color> {EscapeRichText(e.Message)}";
            }

            if (e.Channel == ChatChannel.All)
            {
                finalMessage = finalMessage.Insert(0, $"<smallcaps>[Shout]</smallcaps> ");
            }
            else if (e.Channel == ChatChannel.Party)
            {
                finalMessage = finalMessage.Insert(0, $"<smallcaps>[Party]</smallcaps> ");
            }

            if (e.Channel != ChatChannel.System)
            {
                string time = DateTime.Now.ToString("HH:mm");
                finalMessage = finalMessage.Insert(0, $"<smallcaps>[{time}]</smallcaps> ");
            }

            AddMessage(e.Channel, finalMessage);
        }

        /// <summary>
        /// Replaces each "&lt;" with "&lt;noparse&gt;&lt;&lt;/noparse&gt;" so TextMeshPro shows it
        /// literally. For example, "&lt;b&gt;" shows as text rather than starting bold. Null or
        /// empty input is returned unchanged.
        /// </summary>
        private static string EscapeRichText(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            return text.Replace("<", "<noparse><</noparse>");
        }

        private void OpenChatInput()
        {
            ShowContent();
            IsChatInputOpen = true;
            inputCanvas.alpha = 1.0f;
            // Selecting the field is required, because Update cancels input on any frame where the
            // field is not the selected object.
            EventSystem.current.SetSelectedGameObject(inputField.gameObject);
            inputField.ActivateInputField();
            placeholderText.text = string.Empty;
        }

        private void CompleteChatInput(bool isCancelled)
        {
            IsChatInputOpen = false;
            inputCanvas.alpha = 0.4f;
            EventSystem.current.SetSelectedGameObject(null);
            inputField.DeactivateInputField();

            // Sends before clearing the field. A cancelled input is discarded without sending.
            if (!isCancelled) SendChat(inputField.text);

            inputField.text = null;
            placeholderText.text = m_defaultPlaceholderText;
        }

        /// <summary>
        /// Resets the idle timer even when the panel is already visible. DOKill stops a fade-out in
        /// progress before the 0.1 s fade-in starts.
        /// </summary>
        private void ShowContent()
        {
            m_hideTimer = Time.time;

            if (!m_isHidden) return;

            _canvasGroup.DOKill();

            m_isHidden = false;
            _canvasGroup.DOFade(1.0f, 0.1f);
        }

        private void HideContent()
        {
            // The flag is set before the one-second fade starts, so repeated calls in later frames
            // do nothing.
            if (m_isHidden) return;

            m_isHidden = true;

            _canvasGroup.DOKill();
            _canvasGroup.DOFade(0.0f, 1.0f);
        }

        private void AddMessageObject(ChatChannel channel, string message)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));

            // Evicts the single oldest entry when the list reaches maxMessages. With 64, the 65th
            // message destroys the first one. Hidden messages count toward the cap too.
            if (m_messageTexts.Count == maxMessages)
            {
                var toRemove = m_messageTexts.First();
                Destroy(toRemove.Item2.gameObject);
                m_messageTexts.Remove(toRemove);
            }

            var message_object = Instantiate(messageTextPrefab, contentRect, false);
            var message_text = message_object.GetComponent<TextMeshProUGUI>();

            message_text.text = message;

            m_messageTexts.Add((channel, message_text));

            // The object is still created and kept while its channel is filtered out, so a later
            // tab switch can show it.
            if (!channels.Contains(channel)) message_object.SetActive(false);

            ShowContent();
        }

        /// <summary>
        /// Destroys every child of contentRect but does not touch m_messageTexts.
        /// </summary>
        private void ClearContent()
        {
            foreach (Transform child in contentRect)
            {
                Destroy(child.gameObject);
            }
        }

        private void SendChat(string message)
        {
            // Empty text or text over the limit is dropped without sending. The length check runs
            // before the shout prefix is added, so the sent string can be up to 7 characters
            // longer.
            if (string.IsNullOrEmpty(message) || message.Length > InputCharacterLimit)
                return;

            if (message.StartsWith("/shout "))
            {
                m_isGlobalChatToggled = true;
                _channelIndicatorText.text = "(Shout)";
            }
            else if (message.StartsWith("/say "))
            {
                m_isGlobalChatToggled = false;
            }
            else if (m_isGlobalChatToggled && !message.StartsWith("/"))
            {
                message = message.Insert(0, "/shout ");
            }

            _networkManager.Chat(message);
        }

        private void Update()
        {
            // Dialog visibility is applied every frame and overrides the alpha values set by
            // OpenChatInput and CompleteChatInput.
            if (_dialogManager.IsDialogActive())
            {
                contentCanvas.alpha = 0f;
                inputCanvas.alpha = 0f;
            }
            else
            {
                contentCanvas.alpha = 1f;
                inputCanvas.alpha = IsChatInputOpen ? 1f : 0.4f;
            }

            if (isHideEnabled && !m_isHidden && Time.time - m_hideTimer >= hideTimeSeconds)
            {
                // While input is open, the timer keeps being pushed forward, so the panel does not
                // fade.
                if (IsChatInputOpen) m_hideTimer = Time.time;
                else HideContent();
            }

            if (inputField != null)
            {
                var isInputFieldFocused = EventSystem.current.currentSelectedGameObject == inputField.gameObject;

                // Losing focus, for example by clicking elsewhere, cancels the input without
                // sending. This check runs before the button check in the same frame.
                if (IsChatInputOpen && !isInputFieldFocused)
                    CompleteChatInput(true);

                if (IsChatInputOpen && m_isGlobalChatToggled)
                {
                    _channelIndicatorText.gameObject.SetActive(true);
                }
                else
                {
                    _channelIndicatorText.gameObject.SetActive(false);
                }

                // The "Chat" button opens input, or sends it if input is already open.
                if (Input.GetButtonDown("Chat") && IsChatInputEnabled)
                {
                    if (IsChatInputOpen)
                    {
                        CompleteChatInput(false);
                    }
                    else
                    {
                        OpenChatInput();
                    }
                }
            }
        }

        /// <summary>
        /// Returned by AddEventListener in Start and needed to unregister in OnDestroy.
        /// </summary>
        private Guid _chatMessageEventListenerGuid;

        private void OnDestroy()
        {
            // Removal is skipped when the manager no longer exists.
            if (UnitySingleton<EventManager>.InstanceExists)
            {
                UnitySingleton<EventManager>.Instance.RemoveEventListener<ChatMessageEvent>(_chatMessageEventListenerGuid);
            }
        }

        private void Start()
        {
            // Runs before _canvasGroup is assigned. This works because m_isHidden starts false, so
            // ShowContent only sets the timer and returns before using the canvas group.
            SetChatTabAll();
            _canvasGroup = GetComponent<CanvasGroup>();
            _dialogManager = UnitySingleton<DialogManager>.Instance;
            _networkManager = UnitySingleton<NetworkManager>.Instance;
            _chatMessageEventListenerGuid = UnitySingleton<EventManager>.Instance.AddEventListener<ChatMessageEvent>(OnChatMessage);
            ClearContent();

            // Restored messages call AddMessageObject directly, so they are not appended to
            // _messages again. All of them are tagged System, so only tabs that include System
            // show them.
            foreach (var message in _messages) //Restore messages.
                AddMessageObject(ChatChannel.System, message);

            if (inputField != null)
            {
                inputField.characterLimit = InputCharacterLimit;
                // Clears listeners added at runtime, so this handler is the only one added in
                // code.
                inputField.onValueChanged.RemoveAllListeners();
                inputField.onValueChanged.AddListener(OnInputFieldValueChanged);
            }

            if (inputCanvas != null) inputCanvas.alpha = 0.4f;
            // Saves the scene's placeholder text so CompleteChatInput can restore it after
            // OpenChatInput clears it.
            if (placeholderText != null) m_defaultPlaceholderText = placeholderText.text;

            IsChatInputOpen = false;
            ShowContent();
        }
    }
}
