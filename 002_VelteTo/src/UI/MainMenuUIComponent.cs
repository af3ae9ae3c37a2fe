/*
 * Drives the main menu through connecting to a server, downloading resources, rendering the
 * minimap tile and item icon caches, and logging in. A private state enum decides which panels are
 * visible, and SetMenuState is the one place that switches it and starts the work a state needs.
 * Each frame, Update polls the network manager through RefreshUI, which reacts to connection state
 * changes and redraws the progress bar. Event listeners registered in OnEnable report render
 * progress, world loading, disconnects and a finished login, which loads the next scene. Button
 * clicks start connect and login requests, and their callbacks move the state on.
 */
using DG.Tweening;
using VelteTo.Events;
using VelteTo.Managers;
using VelteTo.Network;
using VelteTo.Network.Packets;
using VelteTo.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace VelteTo.UI
{
    /// <summary>
    /// Serialized fields are assigned in the Unity inspector, and the singleton managers are looked
    /// up in Start, so everything that touches _networkManager or _prefsManager depends on Start
    /// having run first.
    /// </summary>
    public class MainMenuUIComponent : MonoBehaviour
    {
        /// <summary>
        /// The declaration order matters: SetMenuState shows the news panel for every state that
        /// compares greater than or equal to Download. Inserting a member before Download, or
        /// reordering the members, changes which states show news.
        /// </summary>
        private enum MainMenuState
        {
            Connect,
            Download,
            RenderMapTiles,
            RenderItemIcons,
            Login,
            /// <summary>
            /// LoginFinished and LoginFinishedNeedCharacterCreation hide the connect, progress and
            /// login panels and leave only news visible until the LoggedInEvent loads a scene.
            /// </summary>
            LoginFinished,
            LoginFinishedNeedCharacterCreation,
        }

        [Header("Status Panel")]
        [SerializeField] private GameObject _statusPanelGameObject;
        [SerializeField] private TextMeshProUGUI _statusText;
        [SerializeField] private TextMeshProUGUI _errorText;
        [Header("Connect Panel")]
        [SerializeField] private GameObject _connectPanelGameObject;
        [SerializeField] private TMP_InputField _hostField;
        [SerializeField] private Button _connectButton;
        [Header("Progress Panel")]
        [SerializeField] private GameObject _progressPanelGameObject;
        [SerializeField] private Slider _progressSlider;
        [SerializeField] private TextMeshProUGUI _progressBarText;
        [SerializeField] private TextMeshProUGUI _downloadTypeText;
        [Header("Login Panel")]
        [SerializeField] private GameObject _loginPanelGameObject;
        [SerializeField] private Button _loginButton;
        [SerializeField] private Button _registerButton;
        [SerializeField] private TMP_InputField _usernameField;
        [SerializeField] private TMP_InputField _passwordField;
        [SerializeField] private TextMeshProUGUI _playerCountText;
        [Header("News Panel")]
        [SerializeField] private GameObject _newsPanelGameObject;
        [SerializeField] private TextMeshProUGUI _newsText;
        [Header("Options")]
        [SerializeField] private Button _optionsButton;
        [SerializeField] private OptionsWindowUIComponent _optionsUI;
        [Header("Fade In")]
        [SerializeField] private CanvasGroup _faderCanvasGroup;
        [Header("Item Icon Render")]
        [SerializeField] private GameObject _renderPreviewPanel;
        [SerializeField] private RawImage _renderPreviewImage;
        [Header("Other")]
        [SerializeField] private TextMeshProUGUI _miscInfoText;
        /// <summary>
        /// Only its Y euler angle is touched. It is set to 10 degrees whenever the menu enters
        /// Login from another state.
        /// </summary>
        [SerializeField] private Transform _cameraTransform;

        private PreferencesManager _prefsManager;
        private NetworkManager _networkManager;

        /// <summary>
        /// Used in the Connect state whenever remembering is off or the remembered address is null,
        /// empty or whitespace.
        /// </summary>
        public const string DefaultServerAddress = "game.example:7667";

        /// <summary>
        /// Starts as null so that the first RefreshUI comparison always differs from the network
        /// manager's actual state, which forces the status text, button interactability and misc
        /// info to be built on the first frame.
        /// </summary>
        private ConnectionState? _lastConnectionState = null;
        private ConnectionState _connectionState;
        private MainMenuState _menuState = MainMenuState.Connect;
        /// <summary>
        /// Set while a connect request is outstanding and cleared in every branch of both connect
        /// callbacks. It disables the host field, the connect button and the options button.
        /// </summary>
        private bool _isConnecting;
        private bool _isLoggingIn;
        /// <summary>
        /// These guards keep a render from being started twice if SetMenuState is called with the
        /// same render state again. They also make the matching "all finished" handler act only for
        /// a render this menu started.
        /// </summary>
        private bool _isWaitingForRenderMapTiles;
        private bool _isWaitingForRenderItemIcons;

        /// <summary>
        /// Each GUID is the handle returned by AddEventListener, and OnDisable must pass the same
        /// one back to remove exactly that listener.
        /// </summary>
        private System.Guid _loggedInEventListenerGuid;
        private System.Guid _worldResourceLoadedEventListenerGuid;
        private System.Guid _itemCacheLoadedEventListenerGuid;
        private System.Guid _mapTileFinishedRenderingEventListenerGuid;
        private System.Guid _allMapTilesFinishedRenderingEventListenerGuid;
        private System.Guid _itemIconFinishedRenderingEventListenerGuid;
        private System.Guid _allItemIconsFinishedRenderingEventListenerGuid;
        private System.Guid _disconnectedEventListenerGuid;
        private System.Guid _downloadDoneEventListenerGuid;

        private void OnEnable()
        {
            // Listeners are registered on every enable, and the stored GUIDs are overwritten each
            // time, which is why OnDisable must remove them before the next OnEnable.
            EventManager eventManager = UnitySingleton<EventManager>.Instance;
            _loggedInEventListenerGuid = eventManager.AddEventListener<LoggedInEvent>(OnLoggedIn);
            _worldResourceLoadedEventListenerGuid = eventManager.AddEventListener<WorldResourceLoadedEvent>(OnWorldResourceLoaded);
            _itemCacheLoadedEventListenerGuid = eventManager.AddEventListener<ItemCacheLoadedEvent>(OnItemCacheLoaded);
            _mapTileFinishedRenderingEventListenerGuid = eventManager.AddEventListener<MapTileFinishedRenderingEvent>(OnMapTileFinishedRenderingEvent);
            _allMapTilesFinishedRenderingEventListenerGuid = eventManager.AddEventListener<AllMapTilesFinishedRenderingEvent>(OnAllMapTilesFinishedRendering);
            _itemIconFinishedRenderingEventListenerGuid = eventManager.AddEventListener<ItemIconFinishedRenderingEvent>(OnItemIconFinishedRendering);
            _allItemIconsFinishedRenderingEventListenerGuid = eventManager.AddEventListener<AllItemIconsFinishedRenderingEvent>(OnAllItemIconsFinishedRendering);
            _disconnectedEventListenerGuid = eventManager.AddEventListener<DisconnectedEvent>(OnDisconnected);
            _downloadDoneEventListenerGuid = eventManager.AddEventListener<DownloadDoneEvent>(OnDownloadDone);
        }

        private void OnDisable()
        {
            // Removal is skipped when the manager no longer exists.
            if (UnitySingleton<EventManager>.InstanceExists)
            {
                UnitySingleton<EventManager>.Instance.RemoveEventListener<LoggedInEvent>(_loggedInEventListenerGuid);
                UnitySingleton<EventManager>.Instance.RemoveEventListener<WorldResourceLoadedEvent>(_worldResourceLoadedEventListenerGuid);
                UnitySingleton<EventManager>.Instance.RemoveEventListener<ItemCacheLoadedEvent>(_itemCacheLoadedEventListenerGuid);
                UnitySingleton<EventManager>.Instance.RemoveEventListener<MapTileFinishedRenderingEvent>(_mapTileFinishedRenderingEventListenerGuid);
                UnitySingleton<EventManager>.Instance.RemoveEventListener<AllMapTilesFinishedRenderingEvent>(_allMapTilesFinishedRenderingEventListenerGuid);
                UnitySingleton<EventManager>.Instance.RemoveEventListener<ItemIconFinishedRenderingEvent>(_itemIconFinishedRenderingEventListenerGuid);
                UnitySingleton<EventManager>.Instance.RemoveEventListener<AllItemIconsFinishedRenderingEvent>(_allItemIconsFinishedRenderingEventListenerGuid);
                UnitySingleton<EventManager>.Instance.RemoveEventListener<DisconnectedEvent>(_disconnectedEventListenerGuid);
                UnitySingleton<EventManager>.Instance.RemoveEventListener<DownloadDoneEvent>(_downloadDoneEventListenerGuid);
            }
        }

        /// <summary>
        /// Runs after OnEnable, so events can arrive before the managers are cached here. The
        /// handlers that use _networkManager or _prefsManager through SetMenuState rely on events
        /// only arriving later.
        /// </summary>
        private void Start()
        {
            _networkManager = UnitySingleton<NetworkManager>.Instance;
            _prefsManager = UnitySingleton<PreferencesManager>.Instance;

            // The three input fields are switched off and straight back on within the same call
            // before any text is assigned to them.
            _usernameField.gameObject.SetActive(false);
            _passwordField.gameObject.SetActive(false);
            _hostField.gameObject.SetActive(false);

            _usernameField.gameObject.SetActive(true);
            _passwordField.gameObject.SetActive(true);
            _hostField.gameObject.SetActive(true);

            _errorText.text = string.Empty;

            // RemoveAllListeners before AddListener makes sure each button ends up with exactly
            // one handler, even if listeners were assigned elsewhere.
            _connectButton.onClick.RemoveAllListeners();
            _connectButton.onClick.AddListener(OnClickConnect);

            _loginButton.onClick.RemoveAllListeners();
            _loginButton.onClick.AddListener(OnClickLogin);
            _registerButton.onClick.RemoveAllListeners();
            _registerButton.onClick.AddListener(OnClickRegister);

            _optionsButton.onClick.RemoveAllListeners();
            // The options button acts as a toggle, asking the UI manager to close the window if it
            // is open and to open it otherwise.
            _optionsButton.onClick.AddListener(() =>
            {
                if (_optionsUI.IsOpen)
                {
                    UnitySingleton<UIManager>.Instance.CloseWindow(_optionsUI);
                }
                else
                {
                    UnitySingleton<UIManager>.Instance.OpenWindow(_optionsUI);
                }
            });

            _renderPreviewPanel.SetActive(false);

            // This fills the host field and shows only the connect panel before the first Update.
            // The first RefreshUI may call SetMenuState again if the network manager reports
            // Accepted or NotConnected.
            SetMenuState(MainMenuState.Connect);

            // If world data is not loaded yet, OnWorldResourceLoaded initializes the menu world
            // later, when the WorldResourceLoadedEvent fires.
            if (UnitySingleton<ResourceManager>.Instance.WorldData != null)
            {
                // World was loaded: still render world on background
                UnitySingleton<WorldManager>.Instance.InitializeMenuWorld();
            }
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // Escape first drops keyboard focus from any input field and then closes every
                // open window through the UI manager.
                EventSystem.current.SetSelectedGameObject(null);

                UIManager uIManager = UnitySingleton<UIManager>.Instance;
                if (uIManager.CurrentlyOpenWindows.Count > 0)
                {
                    uIManager.CloseAllOpenWindows();
                }
            }

            // RefreshUI runs before the per-state drawing below, so a connection change seen this
            // frame can switch _menuState before the branches read it.
            RefreshUI();

            if (_menuState == MainMenuState.Login)
            {
                // Tab cycles focus from username to password to the login button. Any other
                // selection, including none or the login button itself, goes back to the username
                // field.
                if (Input.GetKeyDown(KeyCode.Tab))
                {
                    GameObject current = EventSystem.current.currentSelectedGameObject;
                    if (current != null && current == _usernameField.gameObject)
                    {
                        EventSystem.current.SetSelectedGameObject(_passwordField.gameObject);
                    }
                    else if (current != null && current == _passwordField.gameObject)
                    {
                        EventSystem.current.SetSelectedGameObject(_loginButton.gameObject);
                    }
                    else
                    {
                        EventSystem.current.SetSelectedGameObject(_usernameField.gameObject);
                    }
                }

                // Enter submits only when both fields are non-empty. OnClickLogin then also
                // rejects whitespace-only values with an error.
                if (Input.GetKeyDown(KeyCode.Return) && !string.IsNullOrEmpty(_usernameField.text) && !string.IsNullOrEmpty(_passwordField.text))
                {
                    OnClickLogin();
                }
            }
            else if (_menuState == MainMenuState.Download)
            {
                // NotDownloading and WaitingForInfo both reset the bar to empty, so nothing is
                // shown until byte counts are known.
                if (_networkManager.DownloadState == DownloadState.NotDownloading)
                {
                    _progressSlider.value = 0f;
                    _progressBarText.text = string.Empty;
                    _downloadTypeText.text = string.Empty;
                }
                else if (_networkManager.DownloadState == DownloadState.WaitingForInfo)
                {
                    _progressSlider.value = 0f;
                    _progressBarText.text = string.Empty;
                    _downloadTypeText.text = string.Empty;
                }
                else if (_networkManager.DownloadState == DownloadState.Downloading)
                {
                    _progressSlider.value = _networkManager.CurrentDownloadBytes / _networkManager.CurrentDownloadSizeBytes;
                    // The byte counts are divided by 1000f for display: 250000 of 1000000 bytes
                    // reads "250 kb / 1000 kb".
                    _progressBarText.text = $"{_networkManager.CurrentDownloadBytes / 1000f} kb / {_networkManager.CurrentDownloadSizeBytes / 1000f} kb";
                    _downloadTypeText.text = $"({_networkManager.CurrentDownloadType})";
                }
                else if (_networkManager.DownloadState == DownloadState.DownloadComplete)
                {
                    _progressSlider.value = 1f;
                    _progressBarText.text = $"{_networkManager.CurrentDownloadType} download complete";
                    _downloadTypeText.text = string.Empty;
                }
            }
            else if (_menuState == MainMenuState.RenderMapTiles)
            {
                // No progress count is available while rendering, so the bar is held full and only
                // the explanatory message changes.
                _progressSlider.value = 1f;
                _progressBarText.text = "Rendering minimap tiles. This may take a while.\n<size=75%>(Minimap tile cache missing or outdated)</size>";
                _downloadTypeText.text = string.Empty;
            }
            else if (_menuState == MainMenuState.RenderItemIcons)
            {
                _progressSlider.value = 1f;
                _progressBarText.text = "Rendering item icons. This may take a while.\n<size=75%>(Item icon cache missing or outdated)</size>";
                _downloadTypeText.text = string.Empty;
            }
        }

        /// <summary>
        /// Sets _menuState and then enables exactly one of the connect, progress or login panels to
        /// match it. The Login branch can redirect to a render state and return early, so the panel
        /// updates at the end then run only for that inner call.
        /// </summary>
        private void SetMenuState(MainMenuState menuState)
        {
            // This runs before _menuState is overwritten, so it fires on every transition into
            // Login, including the returns from the render states. It sets Y to 10 degrees and
            // keeps X and Z.
            if (_menuState != MainMenuState.Login && menuState == MainMenuState.Login)
            {
                Vector3 newRot = _cameraTransform.transform.rotation.eulerAngles;
                newRot.y = 10f;
                _cameraTransform.transform.eulerAngles = newRot;
            }

            _menuState = menuState;
            if (_menuState == MainMenuState.Connect)
            {
                _faderCanvasGroup.alpha = 1f;
                // Whenever the menu returns to Connect, the host field text is replaced with the
                // remembered address or the default, discarding anything typed into it.
                if (_prefsManager.Preferences.IsServerAddressRemembered && !string.IsNullOrWhiteSpace(_prefsManager.Preferences.RememberedServerAddress))
                {
                    _hostField.text = _prefsManager.Preferences.RememberedServerAddress;
                }
                else
                {
                    _hostField.text = DefaultServerAddress;
                }
            }
            else if (_menuState == MainMenuState.Download)
            {
                _faderCanvasGroup.alpha = 1f;
            }
            else if (_menuState == MainMenuState.RenderMapTiles)
            {
                _faderCanvasGroup.alpha = 1f;
                
                // The 0.25-second DOTween delay starts RenderMapTiles after the preview and
                // progress panels have been activated. OnAllMapTilesFinishedRendering clears the
                // flag and comes back to Login.
                if (!_isWaitingForRenderMapTiles)
                {
                    _renderPreviewPanel.SetActive(true);
                    _isWaitingForRenderMapTiles = true;

                    DOTween.Sequence()
                        .AppendInterval(0.25f)
                        .AppendCallback(() => UnitySingleton<WorldManager>.Instance.RenderMapTiles());
                }
            }
            else if (_menuState == MainMenuState.RenderItemIcons)
            {
                _faderCanvasGroup.alpha = 1f;
                
                if (!_isWaitingForRenderItemIcons)
                {
                    _renderPreviewPanel.SetActive(true);
                    _isWaitingForRenderItemIcons = true;

                    DOTween.Sequence()
                        .AppendInterval(0.25f)
                        .AppendCallback(() => UnitySingleton<WorldManager>.Instance.RenderItemIcons());
                }
            }
            else if (_menuState == MainMenuState.Login)
            {
                // Login acts as a gate: map tiles are checked first and item icons second. Each
                // render's completion handler calls SetMenuState(Login) again, so the checks
                // repeat in that order before the login panel appears.
                if (UnitySingleton<ResourceManager>.Instance.MinimapTilesRequireRender)
                {
                    SetMenuState(MainMenuState.RenderMapTiles);
                    return;
                }
                
                if (UnitySingleton<ResourceManager>.Instance.ItemIconsRequireRender)
                {
                    SetMenuState(MainMenuState.RenderItemIcons);
                    return;
                }

                // The fader is set to fully opaque in every other state and fades out over 3
                // seconds only once Login is actually reached.
                _faderCanvasGroup.DOFade(0f, 3f);

                if (_prefsManager.Preferences.IsUsernameRemembered)
                {
                    _usernameField.text = _prefsManager.Preferences.RememberedUsername;
                }
                else
                {
                    _usernameField.text = string.Empty;
                }
                // The password is always cleared on entering Login, while the username is restored
                // only when remembering is enabled.
                _passwordField.text = string.Empty;

                _playerCountText.text = $"<b>{UnitySingleton<NetworkManager>.Instance.PlayerCount}</b> player(s) in the world";
            }

            _connectPanelGameObject.SetActive(_menuState == MainMenuState.Connect);
            _progressPanelGameObject.SetActive(_menuState == MainMenuState.Download || _menuState == MainMenuState.RenderMapTiles || _menuState == MainMenuState.RenderItemIcons);
            _loginPanelGameObject.SetActive(_menuState == MainMenuState.Login);
            // Compares the enum's underlying values, so news is visible in every state except
            // Connect.
            _newsPanelGameObject.SetActive(_menuState >= MainMenuState.Download);
        }

        /// <summary>
        /// An empty or null message hides the error text object as well as clearing it, which is
        /// how every handler clears a previous error.
        /// </summary>
        private void SetError(string error)
        {
            _errorText.text = error;
            _errorText.gameObject.SetActive(!string.IsNullOrEmpty(error));
        }

        /// <summary>
        /// The scene change happens here rather than in OnLoginResponse. The login response only
        /// moves the menu into a LoginFinished state and waits for this event.
        /// </summary>
        private void OnLoggedIn(LoggedInEvent e)
        {
            if (e.IsCharacterCreationNeeded)
            {
                UnitySingleton<SceneManager>.Instance.LoadCharacterCreationScene();
            }
            else
            {
                UnitySingleton<SceneManager>.Instance.LoadGameScene();
            }
        }

        private void OnWorldResourceLoaded(WorldResourceLoadedEvent ev)
        {
            UnitySingleton<WorldManager>.Instance.InitializeMenuWorld();
        }

        /// <summary>
        /// The download progress display reads the network manager directly in Update, and a
        /// finished download moves the menu on through the connection state seen in RefreshUI
        /// rather than through this handler.
        /// </summary>
        private void OnDownloadDone(DownloadDoneEvent ev)
        {
        }

        /// <summary>
        /// Each finished tile replaces the preview texture, so the preview panel shows the most
        /// recent tile while rendering runs.
        /// </summary>
        private void OnMapTileFinishedRenderingEvent(MapTileFinishedRenderingEvent e)
        {
            _renderPreviewImage.texture = e.Texture;
        }

        private void OnAllMapTilesFinishedRendering(AllMapTilesFinishedRenderingEvent e)
        {
            // Completion events are ignored unless this menu started the render, so a render
            // triggered from elsewhere does not change the menu state.
            if (_isWaitingForRenderMapTiles)
            {
                _isWaitingForRenderMapTiles = false;
                _renderPreviewPanel.SetActive(false);

                // Login is entered 0.1 seconds after hiding the preview panel. Because the Login
                // branch re-checks the item icon flag, a pending icon render starts next.
                DOTween.Sequence()
                    .AppendInterval(0.1f)
                    .AppendCallback(() => SetMenuState(MainMenuState.Login));
            }
        }

        private void OnItemCacheLoaded(ItemCacheLoadedEvent e)
        {
        }

        private void OnItemIconFinishedRendering(ItemIconFinishedRenderingEvent e)
        {
            _renderPreviewImage.texture = e.Texture;
        }

        /// <summary>
        /// Mirrors the map tile handler: it acts only if the icon render was started here, and
        /// after 0.1 seconds it goes to Login, which then shows the login panel if no render is
        /// still required.
        /// </summary>
        private void OnAllItemIconsFinishedRendering(AllItemIconsFinishedRenderingEvent e)
        {
            if (_isWaitingForRenderItemIcons)
            {
                _isWaitingForRenderItemIcons = false;
                _renderPreviewPanel.SetActive(false);

                DOTween.Sequence()
                    .AppendInterval(0.1f)
                    .AppendCallback(() => SetMenuState(MainMenuState.Login));
            }
        }

        /// <summary>
        /// A disconnect event returns to Connect, which also resets the host field text. RefreshUI
        /// makes the same switch when it sees NotConnected.
        /// </summary>
        private void OnDisconnected(DisconnectedEvent e)
        {
            SetMenuState(MainMenuState.Connect);
        }

        /// <summary>
        /// Builds two lines. The first holds build, protocol and the three cache versions, with a
        /// grey "not found" label for any cache that is null. The second holds the server address,
        /// or stays empty when not connected. It is rebuilt only when the connection state changes.
        /// </summary>
        private void ReconstructMiscInfoText()
        {
            ResourceManager resourceManager = UnitySingleton<ResourceManager>.Instance;
            string worldVersionText = "<color=#cccccc>World Cache not found</color>";
            if (resourceManager.WorldData != null)
            {
                worldVersionText = $"World Cache <b>{resourceManager.WorldData.Version}</b>";
            }

            string itemVersionText = "<color=#cccccc>Item Cache not found</color>";
            if (resourceManager.ItemCache != null)
            {
                itemVersionText = $"Item Cache <b>{resourceManager.ItemCache.Version}</b>";
            }

            string enchantmentVersionText = "<color=#cccccc>Enchantment Cache not found</color>";
            if (resourceManager.EnchantmentCache != null)
            {
                enchantmentVersionText = $"Enchantment Cache <b>{resourceManager.EnchantmentCache.Version}</b>";
            }

            string protocolVersionText = $"Protocol <b>{NetworkManager.ProtocolVersion}</b>";

            string buildVersionText = "Build <b>" + Application.version + "</b>";
            string serverAddressText = string.Empty;
            if (UnitySingleton<NetworkManager>.Instance.IsConnected)
            {
                serverAddressText = $"Server address: {UnitySingleton<NetworkManager>.Instance.CurrentServerAddress}";
            }

            _miscInfoText.text = $"({buildVersionText}, {protocolVersionText}, {worldVersionText}, {itemVersionText}, {enchantmentVersionText})\n{serverAddressText}";
        }

        /// <summary>
        /// Called every frame from Update. The status text, host field, connect and login buttons
        /// and misc info are only rewritten when the polled connection state differs from the
        /// previous frame's. The options button is re-evaluated every frame.
        /// </summary>
        private void RefreshUI()
        {
            _connectionState = _networkManager.State;
            if (_connectionState != _lastConnectionState)
            {
                string connectionText = string.Empty;
                if (_networkManager.State == ConnectionState.Connecting)
                {
                    connectionText = "Connecting...";
                }
                else if (_networkManager.State == ConnectionState.Accepted)
                {
                    // Entering Accepted sends the menu to Login, which may redirect to a render
                    // state first. The connect callback can make the same call when the handshake
                    // reports resources ok.
                    connectionText = "Connected";
                    SetMenuState(MainMenuState.Login);
                }
                else if (_networkManager.State == ConnectionState.AcceptedDownloading)
                {
                    connectionText = "Connected. Downloading resources...";
                }
                else if (_networkManager.State == ConnectionState.AcceptedDownloadingDone)
                {
                    connectionText = "Connected. Download done...";
                }
                else if (_networkManager.State == ConnectionState.Rejected)
                {
                    connectionText = "Disconnected";
                }
                else if (_networkManager.State == ConnectionState.LoggingIn)
                {
                    connectionText = "Logging in...";
                }
                else if (_networkManager.State == ConnectionState.NotConnected)
                {
                    connectionText = "Disconnected";
                    // Entering NotConnected resets the menu to Connect, including a new host field
                    // value.
                    SetMenuState(MainMenuState.Connect);
                }
                else if (_networkManager.State == ConnectionState.LoggedIn)
                {
                    connectionText = "Logged In";
                }

                _statusText.text = connectionText;

                // These are recomputed only inside this block, so they reflect _isConnecting and
                // _isLoggingIn as they are when the connection state changes, not later changes to
                // those flags.
                _hostField.interactable = !_isConnecting;
                _connectButton.interactable = (_connectionState == ConnectionState.NotConnected) && !_isConnecting;
                _loginButton.interactable = (_connectionState == ConnectionState.Accepted) && !_isLoggingIn;

                ReconstructMiscInfoText();
            }

            // Stored after the comparison so that the next frame only reacts to a new change.
            _lastConnectionState = _connectionState;

            // Options are blocked while downloading, rendering, finishing login, connecting or
            // logging in. If the window is already open when this becomes false, it is closed on
            // the same frame.
            _optionsButton.interactable =
                _menuState != MainMenuState.RenderMapTiles &&
                _menuState != MainMenuState.RenderItemIcons &&
                _menuState != MainMenuState.Download &&
                _menuState != MainMenuState.LoginFinished &&
                _menuState != MainMenuState.LoginFinishedNeedCharacterCreation &&
                !_isConnecting && !_isLoggingIn;

            if (!_optionsButton.interactable && _optionsUI.IsOpen)
            {
                UnitySingleton<UIManager>.Instance.CloseWindow(_optionsUI);
            }
        }

        /// <summary>
        /// Validates the host text, remembers it if the preference is on, and starts the handshake.
        /// The success callback picks Login or Download from the handshake status, and any other
        /// status ends the attempt without changing state or news.
        /// </summary>
        public void OnClickConnect()
        {
            SetError(string.Empty);

            // Whitespace-only host text is rejected before any connection attempt, and
            // _isConnecting stays false.
            if (string.IsNullOrWhiteSpace(_hostField.text))
            {
                SetError("Illegal input");
                return;
            }

            if (_prefsManager.Preferences.IsServerAddressRemembered)
            {
                _prefsManager.SetRememberedServerAddress(_hostField.text);
            }

            _isConnecting = true;
            _networkManager.Connect(_hostField.text,
                response =>
                {
                    if (response.Status == HandshakeResponseStatus.AcceptedResourcesOk)
                    {
                        SetMenuState(MainMenuState.Login);
                    }
                    else if (response.Status == HandshakeResponseStatus.AcceptedNeedsDownload)
                    {
                        SetMenuState(MainMenuState.Download);
                    }
                    else
                    {
                        _isConnecting = false;
                        return;
                    }

                    // An empty news string from the server shows an italic "No news" placeholder
                    // instead of blank text.
                    if (response.LatestNews.Length > 0)
                    {
                        _newsText.text = response.LatestNews;
                    }
                    else
                    {
                        _newsText.text = "<i> No news</i>";
                    }

                    _isConnecting = false;
                },
                errorMessage =>
                {
                    // The error callback reads _hostField.text when it runs, so the message shows
                    // the field's text at that moment.
                    SetError($"Failed to connect to {_hostField.text}:\n{errorMessage}");
                    _isConnecting = false;
                });
        }

        /// <summary>
        /// Called from the login button and from Enter in Update. It validates both fields,
        /// remembers the username if the preference is on, and sends the login request.
        /// OnLoginResponse handles the reply.
        /// </summary>
        public void OnClickLogin()
        {
            SetError(string.Empty);
            string username = _usernameField.text;
            string password = _passwordField.text;

            if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password))
            {
                SetError("Illegal input");
                return;
            }

            if (_prefsManager.Preferences.IsUsernameRemembered)
            {
                _prefsManager.SetRememberedUsername(username);
            }

            _networkManager.Login(username, password, OnLoginResponse);
        }

        public void OnClickRegister()
        {
            Application.OpenURL("https://register.example");
        }

        /// <summary>
        /// Success moves the menu to a LoginFinished state without loading a scene. IllegalInput
        /// and AlreadyLoggedIn send the menu back to Connect. Any other failure keeps the login
        /// panel open with an error so the user can retry.
        /// </summary>
        public void OnLoginResponse(LoginResponsePacket packet)
        {
            if (packet.Status == LoginResponseStatus.Accepted)
            {
                SetError(string.Empty);
                SetMenuState(MainMenuState.LoginFinished);
            }
            else if (packet.Status == LoginResponseStatus.AcceptedNeedsCharacterCreation)
            {
                SetError(string.Empty);
                SetMenuState(MainMenuState.LoginFinishedNeedCharacterCreation);
            }
            else if (packet.Status == LoginResponseStatus.ErrorOccured)
            {
                SetError("There was an error logging in");
            }
            else if (packet.Status == LoginResponseStatus.WrongCredentials)
            {
                SetError("The email or password you entered was incorrect");
            }
            else if (packet.Status == LoginResponseStatus.ServerFull)
            {
                SetError("The server is full! Please try again later");
            }
            else if (packet.Status == LoginResponseStatus.IllegalInput)
            {
                SetError("Illegal input reported by server");
                SetMenuState(MainMenuState.Connect);
            }
            else if (packet.Status == LoginResponseStatus.AlreadyLoggedIn)
            {
                SetError("That account is already logged in");
                SetMenuState(MainMenuState.Connect);
            }
            else
            {
                SetError("Unknown status");
            }
        }
    }
}
