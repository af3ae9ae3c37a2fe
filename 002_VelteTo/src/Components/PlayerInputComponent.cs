/*
 * Drives the local player's input each frame once Initialize has bound it to a networked
 * character. Update makes the orbital camera follow the character, toggles game windows on
 * hotkeys, and passes the mouse to HandleMouseFocusInput. That method highlights hovered entities,
 * sends interactions, or walks to clicked terrain. A consumed click, or a right click over UI,
 * cancels a pending item combination or target selection. The begin handler of each of those modes
 * ends the other, and a finished combination is sent as a combine request. Zoom is stored as a
 * target follow offset that the camera eases toward every frame.
 */
using Cinemachine;
using DG.Tweening;
using System;
using System.Collections.Generic;
using VelteTo.Events;
using VelteTo.Managers;
using VelteTo.UI;
using VelteTo.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace VelteTo.Components
{
    public class PlayerInputComponent : MonoBehaviour
    {
        /// <summary>
        /// Virtual camera whose orbital transposer is read in Start and steered every frame.
        /// </summary>
        [SerializeField]
        private CinemachineVirtualCamera _camera;

        [SerializeField]
        private LayerMask _terrainLayerMask;

        /// <summary>
        /// Layers ray-tested for hoverable entities; _terrainLayerMask holds the layers tested for
        /// walk destinations.
        /// </summary>
        [SerializeField]
        private LayerMask _focusLayerMask;

        private const string EntityTag = "Entity";

        public NetworkEntityComponent NetEnt { get; private set; }
        private InfoComponent _characterInfo;
        private CharacterMovementComponent _characterMovement;

        private Camera _mainCamera;
        /// <summary>
        /// Primary hovered entity; BeginFocusEvent fires only when this changes.
        /// </summary>
        private NetworkEntityComponent _currentFocusedEnt;

        private EventManager _eventManager;

        private CinemachineOrbitalTransposer _orbitalController;
        private float _defaultOrbitalControllerSpeed;
        /// <summary>
        /// Orbit speed while dragging with the right mouse button.
        /// </summary>
        private float _mouseModeOrbitalControllerSpeed;
        /// <summary>
        /// Set once a right-button drag moves the mouse; on later frames it switches the orbit axis
        /// to the mouse.
        /// </summary>
        private bool _wasRightClickingLastFrame;
        private Vector2 _lastMousePosition;
        private Vector3 _defaultOrbitalFollowOffset;
        /// <summary>
        /// Target offset the camera eases toward; zoom input only changes its height.
        /// </summary>
        private Vector3 _currentOrbitalFollowOffset;
        /// <summary>
        /// Set in dialog mode: it freezes zoom and stops nearby entities being gathered into focus.
        /// </summary>
        private bool _isCameraZoomLocked;

        private bool _isInitialized;

        /// <summary>
        /// Character position on the previous frame, used to detect teleports. It starts at zero,
        /// so a character placed 5 or more units from the origin also causes one reset on the first
        /// frame.
        /// </summary>
        private Vector3 _lastPlayerPos;
        /// <summary>
        /// True while the reset sequence runs, so one jump does not start a second sequence.
        /// </summary>
        private bool _isResettingCamera;

        public InventoryItemUIComponent CurrentItemComboSourceSlot { get; private set; }
        public InventoryItemUIComponent CurrentItemComboTargetSlot { get; private set; }

        /// <summary>
        /// True between TargetInputBeginEvent and TargetInputCompleteEvent; during that time a left
        /// click on an interactable picks that entity instead of interacting with it.
        /// </summary>
        private bool _isDoingTargetSelection;

        

        private Guid _itemComboInputBeginEventListenerGuid;
        private Guid _itemComboInputHoverEventListenerGuid;
        private Guid _itemComboInputCompleteEventListenerGuid;
        private Guid _targetInputBeginEventListenerGuid;
        private Guid _targetInputCompleteEventListenerGuid;

        private void OnDestroy()
        {
            // Removal is skipped when the manager no longer exists.
            if (_isInitialized && UnitySingleton<EventManager>.InstanceExists)
            {
                UnitySingleton<EventManager>.Instance.RemoveEventListener<ItemComboInputBeginEvent>(_itemComboInputBeginEventListenerGuid);
                UnitySingleton<EventManager>.Instance.RemoveEventListener<ItemComboInputHoverEvent>(_itemComboInputHoverEventListenerGuid);
                UnitySingleton<EventManager>.Instance.RemoveEventListener<ItemComboInputCompleteEvent>(_itemComboInputCompleteEventListenerGuid);
                UnitySingleton<EventManager>.Instance.RemoveEventListener<TargetInputBeginEvent>(_targetInputBeginEventListenerGuid);
                UnitySingleton<EventManager>.Instance.RemoveEventListener<TargetInputCompleteEvent>(_targetInputCompleteEventListenerGuid);
            }
        }

        private void Start()
        {
            _mainCamera = Camera.main;

            _eventManager = UnitySingleton<EventManager>.Instance;

            _orbitalController = _camera.GetCinemachineComponent<CinemachineOrbitalTransposer>();
            // The inspector-set orbit speed and follow offset become the defaults here.
            // SetCameraToNormalMode restores this offset, so Initialize relies on Start having run
            // first.
            _defaultOrbitalControllerSpeed = _orbitalController.m_XAxis.m_MaxSpeed;
            _defaultOrbitalFollowOffset = _orbitalController.m_FollowOffset;
            _currentOrbitalFollowOffset = _defaultOrbitalFollowOffset;

            // 2.5 times the default, e.g. a default max speed of 300 gives 750 while
            // mouse-orbiting.
            _mouseModeOrbitalControllerSpeed = _defaultOrbitalControllerSpeed * 2.5f;
        }

        private void Update()
        {
            // Nothing runs until Initialize has bound a character.
            if (_characterInfo == null)
            {
                return;
            }

            // camera jolt if player teleports.
            if (!_isResettingCamera)
            {
                // A move of 5 units or more within one frame counts as a teleport. The virtual
                // camera is switched off for 0.25 seconds and then back on, instead of trailing
                // the character across the gap.
                if (Vector3.Distance(_lastPlayerPos, _characterInfo.transform.position) >= 5f)
                {
                    _isResettingCamera = true;

                    Sequence s = DOTween.Sequence();

                    s.AppendCallback(() =>
                    {
                        SetIsCameraActive(false);
                    });
                    s.AppendInterval(0.25f);
                    s.AppendCallback(() =>
                    {
                        SetIsCameraActive(true);
                        _isResettingCamera = false;
                    });

                    s.Play();
                }
            }
            _lastPlayerPos = _characterInfo.transform.position;

            // At 60 fps the factor is 0.25, so each frame closes a quarter of the remaining
            // distance; below 15 fps Lerp clamps the factor to 1 and the offset snaps.
            _orbitalController.m_FollowOffset = Vector3.Lerp(_orbitalController.m_FollowOffset, _currentOrbitalFollowOffset, 15f * Time.deltaTime);

            UIManager uiManager = UnitySingleton<UIManager>.Instance;

            // handle opening UI Windows
            if (!IsCurrentlyUsingInputField())
            {
                // Each hotkey opens its window if closed and closes it if open. Only the first
                // matching key in this order counts in a frame.
                WindowUIComponent windowToOpenOrClose = null;
                if (Input.GetKeyDown(KeyCode.K))
                {
                    windowToOpenOrClose = uiManager.SkillGuideUI;
                }
                else if (Input.GetKeyDown(KeyCode.I))
                {
                    windowToOpenOrClose = uiManager.InventoryUI;
                }
                else if (Input.GetKeyDown(KeyCode.C))
                {
                    windowToOpenOrClose = uiManager.CharacterUI;
                }
                else if (Input.GetKeyDown(KeyCode.F5))
                {
                    windowToOpenOrClose = uiManager.BugReportUI;
                }
                else if (Input.GetKeyDown(KeyCode.Q))
                {
                    windowToOpenOrClose = uiManager.QuestLogUI;
                }
                else if(Input.GetKeyDown(KeyCode.M))
                {
                    windowToOpenOrClose = uiManager.MapUI;
                }

                if (windowToOpenOrClose != null)
                {
                    if (!windowToOpenOrClose.IsOpen)
                    {
                        uiManager.OpenWindow(windowToOpenOrClose);
                    }
                    else
                    {
                        uiManager.CloseWindow(windowToOpenOrClose);
                    }
                }
            }

            // escape stuff
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (!IsCurrentlyUsingInputField())
                {
                    // Escape first closes every open window and opens the escape menu only when
                    // none are open. The selection is cleared even while typing, which takes focus
                    // off an input field.
                    if (uiManager.CurrentlyOpenWindows.Count > 0) // esc close all windows
                    {
                        uiManager.CloseAllOpenWindows();
                    }
                    else if (uiManager.EscapeMenuUI != null) // esc open escape ui
                    {
                        uiManager.OpenWindow(uiManager.EscapeMenuUI);
                    }
                }

                EventSystem.current.SetSelectedGameObject(null); // deselect all UI stuff.
            }

            bool isMouseHoveredOverUi = EventSystem.current.IsPointerOverGameObject();
            // True when this frame's click was used by an interaction, the interaction menu or a
            // walk order.
            bool didUseClick = HandleMouseFocusInput(isMouseHoveredOverUi);

            bool didCancelTarget = isMouseHoveredOverUi && Input.GetMouseButtonDown(1);

            // Either kind of click ends a pending item combination or target selection. No target
            // is attached, so a combination is cancelled without sending anything.
            if (didUseClick || didCancelTarget)
            {
                // cancel item combo
                if (CurrentItemComboSourceSlot != null)
                {
                    _eventManager.TriggerEvent(new ItemComboInputCompleteEvent());
                }

                // cancel target
                if (_isDoingTargetSelection)
                {
                    _eventManager.TriggerEvent(new TargetInputCompleteEvent());
                }
            }

            if (IsCurrentlyUsingInputField())
            {
                // While typing, orbit speed is zeroed so keys mapped to the Horizontal axis do not
                // turn the camera.
                _orbitalController.m_XAxis.m_MaxSpeed = 0f;
            }
            else
            // rotate camera around player
            {
                // Right-button orbiting starts only when the world did not use this frame's click;
                // right-clicking an interactable opens its menu instead.
                if (Input.GetMouseButton(1) && !didUseClick)
                {
                    // Initiated a right click, set all the stuff for the mouse orbital.
                    if (_wasRightClickingLastFrame)
                    {
                        _orbitalController.m_XAxis.m_InvertInput = false;
                        _orbitalController.m_XAxis.m_InputAxisName = "Mouse X";
                        _orbitalController.m_XAxis.m_MaxSpeed = _mouseModeOrbitalControllerSpeed;
                    }
                    // Mouse is dragging, then enable mouse camera orbitment.
                    else if (Vector2.Distance(Input.mousePosition, _lastMousePosition) > 0.1f)
                    {
                        if (!isMouseHoveredOverUi)
                        {
                            _wasRightClickingLastFrame = true;
                        }
                    }

                    // mouse scroll camera
                    if (!_isCameraZoomLocked)
                    {
                        // Vertical drag zooms at a rate scaled by screen height: at 1080 pixels
                        // that is 216 offset units per unit of Mouse Y per second.
                        _currentOrbitalFollowOffset.y -= Input.GetAxis("Mouse Y") * (Screen.height * 0.2f) * Time.deltaTime;
                    }
                }
                else
                {
                    // Releasing the button, or a consumed click, restores the inverted Horizontal
                    // axis at default speed.
                    _wasRightClickingLastFrame = false;

                    // Just releases right clicking, set the stuff back to regular camera.
                    _orbitalController.m_XAxis.m_InvertInput = true;
                    _orbitalController.m_XAxis.m_InputAxisName = "Horizontal";
                    _orbitalController.m_XAxis.m_MaxSpeed = _defaultOrbitalControllerSpeed;

                    // keyboard scroll camera
                    if (!_isCameraZoomLocked)
                    {
                        // Vertical-axis keys change the height at 25 units per second; pressing up
                        // lowers the camera.
                        _currentOrbitalFollowOffset.y += Input.GetAxis("Vertical") * -25f * Time.deltaTime;
                    }
                }

                // Height stays between 6.5 and 30; the dialog offset height of 8 falls inside this
                // range.
                _currentOrbitalFollowOffset.y = Mathf.Clamp(_currentOrbitalFollowOffset.y, 6.5f, 30f);
            }

            _lastMousePosition = Input.mousePosition;
        }

        private bool IsCurrentlyUsingInputField()
        {
            // True only when the selected UI object has a TMP_InputField.
            if (EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject.GetComponent<TMP_InputField>() != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true when a click was used this frame. Entities are tested first, and terrain is
        /// tested only if no entity click was used; with the pointer over UI, any focus ends
        /// instead.
        /// </summary>
        private bool HandleMouseFocusInput(bool isMouseHoveredOverUi)
        {
            bool retVal = false;
            if (!isMouseHoveredOverUi)
            {
                Ray ray = _mainCamera.ScreenPointToRay(Input.mousePosition);

                if (Physics.Raycast(ray, out RaycastHit hit, float.PositiveInfinity, _focusLayerMask)) // non allocating
                {
                    List<NetworkEntityComponent> focusedEnts = new List<NetworkEntityComponent>();
                    NetworkEntityComponent netEnt = null;
                    {
                        // The hit collider's root object must be tagged Entity and carry a
                        // NetworkEntityComponent. The local player is never added to the focus
                        // list.
                        GameObject rootObj = hit.transform.root.gameObject;
                        if (rootObj.tag == EntityTag)
                        {
                            netEnt = rootObj.GetComponent<NetworkEntityComponent>();

                            if (netEnt != null)
                            {
                                if (netEnt.Player == null || !netEnt.Player.IsLocalPlayer)
                                {
                                    focusedEnts.Add(netEnt);
                                }
                            }
                        }
                    }

                    if (netEnt != null && !_isCameraZoomLocked) // for now, disable nearby ent focusing during dialog mode.
                    {
                        // Other entities whose colliders overlap a 2 by 2 by 2 box centred on the
                        // hit object are gathered too, skipping the primary entity, the local
                        // player and duplicates, so the interaction menu can list them all.
                        Collider[] overlappingColliders = Physics.OverlapBox(hit.transform.position, Vector3.one, Quaternion.identity, _focusLayerMask, QueryTriggerInteraction.Ignore);

                        for (int i = 0; i < overlappingColliders.Length; i++)
                        {
                            GameObject rootObj = overlappingColliders[i].transform.root.gameObject;

                            if (rootObj == netEnt.gameObject)
                            {
                                continue;
                            }

                            if (rootObj.tag == EntityTag)
                            {
                                NetworkEntityComponent otherNetEnt = rootObj.GetComponent<NetworkEntityComponent>();

                                if (otherNetEnt == null)
                                {
                                    continue;
                                }

                                if (otherNetEnt.Player != null)
                                {
                                    if (otherNetEnt.Player.IsLocalPlayer)
                                    {
                                        continue;
                                    }
                                }

                                if (focusedEnts.Contains(otherNetEnt))
                                {
                                    continue;
                                }

                                focusedEnts.Add(otherNetEnt);
                            }
                        }

                        // Because this only fires when the primary entity changes, the nearby list
                        // is not refreshed while the pointer stays on the same entity.
                        if (_currentFocusedEnt != netEnt)
                        {
                            _eventManager.TriggerEvent(new BeginFocusEvent { FocusedEnts = focusedEnts });
                            _currentFocusedEnt = netEnt;
                        }

                        InteractableComponent interactable = netEnt.Interactable;
                        // Clicks act only on entities with at least one interaction.
                        if (interactable != null && interactable.Interactions.Count > 0)
                        {
                            // Left click hides the walk marker. It then either completes target
                            // selection with this entity, which _currentFocusedEnt was just set
                            // to, or sends the entity's first interaction to the server.
                            if (Input.GetMouseButtonDown(0))
                            {
                                retVal = true;
                                UnitySingleton<EventManager>.Instance.TriggerEvent(new HideMovementIndicatorEvent());

                                if (_isDoingTargetSelection)
                                {
                                    UnitySingleton<EventManager>.Instance.TriggerEvent(new TargetInputCompleteEvent { TargetEntity = _currentFocusedEnt });
                                }
                                else
                                {
                                    UnitySingleton<NetworkManager>.Instance.Interact(netEnt.NetId, interactable.Interactions[0]);
                                }
                            }
                            else if (Input.GetMouseButtonDown(1))
                            {
                                // Right click opens the interaction menu for all focused entities
                                // and ends the highlight. _currentFocusedEnt is kept, so focus
                                // does not begin again until the pointer reaches another entity.
                                retVal = true;
                                _eventManager.TriggerEvent(new OpenInteractionMenuEvent { FocusedEnts = focusedEnts });
                                _eventManager.TriggerEvent(new EndFocusEvent());
                            }
                        }
                    }
                    else if(_currentFocusedEnt != null)
                    {
                        // Reached when the hit is not an entity or dialog mode is on.
                        _eventManager.TriggerEvent(new EndFocusEvent());
                        _currentFocusedEnt = null;
                    }
                }

                if (!retVal)
                {
                    // Terrain is tested only when no entity click was used, so clicking a
                    // character does not also walk there.
                    if (Physics.Raycast(ray, out RaycastHit terrainHit, float.PositiveInfinity, _terrainLayerMask)) // non allocating
                    {
                        // The move uses only the ground plane, taken from the x and z of the hit
                        // point.
                        Vector2 moveDestination = new Vector2(terrainHit.point.x, terrainHit.point.z);

                        if (Input.GetMouseButtonDown(0))
                        {
                            MovePlayerAndShowIndicator(moveDestination, terrainHit.point, terrainHit.normal);
                            retVal = true;
                        }
                        else if (Input.GetMouseButtonDown(1))
                        {
                        }
                    }
                }
            }
            else if (_currentFocusedEnt != null)
            {
                // Pointer over UI ends focus.
                UnitySingleton<EventManager>.Instance.TriggerEvent(new EndFocusEvent());
                _currentFocusedEnt = null;
            }

            return retVal;
        }

        /// <summary>
        /// Binds the controller to a character. Listeners are added only on the first call, so a
        /// later call for another entity rebinds the camera and UI without adding duplicate
        /// handlers.
        /// </summary>
        public void Initialize(NetworkEntityComponent netEnt)
        {
            // Do Event Listener Stuff
            {
                if (!_isInitialized)
                {
                    EventManager eventManager = UnitySingleton<EventManager>.Instance;
                    _itemComboInputBeginEventListenerGuid = eventManager.AddEventListener<ItemComboInputBeginEvent>(OnItemComboInputBegin);
                    _itemComboInputHoverEventListenerGuid = eventManager.AddEventListener<ItemComboInputHoverEvent>(OnItemComboInputHover);
                    _itemComboInputCompleteEventListenerGuid = eventManager.AddEventListener<ItemComboInputCompleteEvent>(OnItemComboInputComplete);

                    _targetInputBeginEventListenerGuid = eventManager.AddEventListener<TargetInputBeginEvent>(OnTargetInputBegin);
                    _targetInputCompleteEventListenerGuid = eventManager.AddEventListener<TargetInputCompleteEvent>(OnTargetInputComplete);
                }
            }

            NetEnt = netEnt;
            _characterInfo = netEnt.Info;
            _characterMovement = netEnt.Movement;

            _camera.Follow = netEnt.transform;
            _camera.LookAt = netEnt.transform;
            // Snaps the camera onto the character before following resumes.
            _camera.transform.position = _characterInfo.transform.position;
            SetCameraToNormalMode();

            UnitySingleton<UIManager>.Instance.InventoryUI.Init();
            UnitySingleton<UIManager>.Instance.CharacterUI.Init(NetEnt.Info, NetEnt.Equipment, NetEnt.Class);
            UnitySingleton<UIManager>.Instance.StatusHUDUI.Init(NetEnt.Info);

            _isInitialized = true;
        }

        public void SetCameraToDialogMode()
        {
            // Fixed offset 8 up and 10 behind, with zoom locked until SetCameraToNormalMode.
            _currentOrbitalFollowOffset = new Vector3(0, 8, -10);
            _isCameraZoomLocked = true;
        }

        public void SetCameraToNormalMode()
        {
            _currentOrbitalFollowOffset = _defaultOrbitalFollowOffset;
            _isCameraZoomLocked = false;
        }

        public void OnItemComboInputBegin(ItemComboInputBeginEvent ev)
        {
            // Starting a combination ends any target selection first.
            if(_isDoingTargetSelection)
            {
                _eventManager.TriggerEvent(new TargetInputCompleteEvent { TargetEntity = null });
            }

            CurrentItemComboSourceSlot = ev.SlotUi;
        }

        public void OnItemComboInputHover(ItemComboInputHoverEvent ev)
        {
            // Unhighlights the previously hovered slot before remembering the new one.
            if (CurrentItemComboTargetSlot != null)
            {
                CurrentItemComboTargetSlot.SetIsHighlightEnabled(false);
            }

            CurrentItemComboTargetSlot = ev.SlotUi;
        }

        /// <summary>
        /// A null target in the event, as sent when cancelling, sends nothing. Either way both
        /// slots are unhighlighted and cleared.
        /// </summary>
        public void OnItemComboInputComplete(ItemComboInputCompleteEvent ev)
        {
            // reset highlight ui states
            if (CurrentItemComboSourceSlot != null)
            {
                CurrentItemComboSourceSlot.SetIsHighlightEnabled(false);
            }

            if (CurrentItemComboTargetSlot != null)
            {
                CurrentItemComboTargetSlot.SetIsHighlightEnabled(false);
            }

            CurrentItemComboTargetSlot = ev.TargetSlotUi;

            if (CurrentItemComboSourceSlot != null && CurrentItemComboTargetSlot != null)
            {
                // Type 1 is an inventory slot and type 0 an equipment slot in the character
                // window. Only the matching index is filled, e.g. inventory slot 5 gives type 1,
                // inventory 5 and equipment 0.
                byte targetItemSlotType = (byte)(CurrentItemComboTargetSlot.HostCharacterWindow == null ? 1 : 0);
                byte targetItemInventorySlot = 0;
                byte targetItemEquipmentSlot = 0;

                if (CurrentItemComboTargetSlot.HostCharacterWindow == null)
                {
                    targetItemInventorySlot = CurrentItemComboTargetSlot.Slot;
                }
                else
                {
                    targetItemEquipmentSlot = (byte)CurrentItemComboTargetSlot.EquipmentSlot.Value;
                }

                UnitySingleton<NetworkManager>.Instance.QueueOutgoingPacket(new Network.Packets.InventoryItemCombineRequestPacket
                {
                    SourceItemSlot = CurrentItemComboSourceSlot.Slot,
                    TargetItemSlotType = targetItemSlotType,
                    TargetItemInventorySlot = targetItemInventorySlot,
                    TargetItemEquipmentSlot = targetItemEquipmentSlot
                });
            }

            // reset states
            CurrentItemComboSourceSlot = null;
            CurrentItemComboTargetSlot = null;
        }

        public void OnTargetInputBegin(TargetInputBeginEvent ev)
        {
            // Starting target selection ends any pending combination without a target.
            if(CurrentItemComboSourceSlot != null)
            {
                _eventManager.TriggerEvent(new ItemComboInputCompleteEvent { TargetSlotUi = null });
            }

            _isDoingTargetSelection = true;
        }

        public void OnTargetInputComplete(TargetInputCompleteEvent ev)
        {
            _isDoingTargetSelection = false;
        }

        public void SetIsCameraActive(bool val)
        {
            _orbitalController.VirtualCamera.gameObject.SetActive(val);
            _orbitalController.enabled = val;
            // NOTES():
            // Just disabling the VirtualCamera doesn't disable the camera brain, thus overriding whatever active ortho camera taht the map sets, so disable the orbital controller as well.
        }

        /// <summary>
        /// Also used for terrain clicks. It closes the interaction menu, sends the x/z move to the
        /// server, and raises MovementInputEvent, which places the walk marker.
        /// </summary>
        public void MovePlayerAndShowIndicator(Vector2 destination, Vector3 indicatorPosition, Vector3 indicatorNormal)
        {
            _eventManager.TriggerEvent(new CloseInteractionMenuEvent());
            UnitySingleton<NetworkManager>.Instance.Move(destination.x, destination.y);
            _eventManager.TriggerEvent(new MovementInputEvent { Destination = destination, DestinationHitPoint = indicatorPosition, DestinationNormal = indicatorNormal });
        }
    }
}
