/*
 * Runs the cooking or smelting window for a station. Dropped or input-event items are shown in
 * cookware and ingredient slots at once, and a request packet goes to the server. Server reply
 * packets then lock or unlock inventory bag slots and set the ingredient slot count and the
 * maximum cook quantity. Shared state holds it together: _bagSlotMap links each filled slot to its
 * source bag slot, two lock arrays record locked bag slots, and _ingredientCount gates the Cook
 * button. Init must run before packets or input arrive, since it builds the slot lists that
 * Refresh and the removal paths index.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using VelteTo.Components;
using VelteTo.Events;
using VelteTo.Managers;
using VelteTo.Network;
using VelteTo.Network.Packets;
using VelteTo.Resources;
using VelteTo.Utility;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace VelteTo.UI
{
    /// <summary>
    /// A window that shows at most four cookware and four ingredient slots. It mirrors, on the
    /// client, the cooking job that the server runs.
    /// </summary>
    public class CookingUIComponent : WindowUIComponent
    {
        [Header("Cooking")]
        [SerializeField] private GameObject _cookwarePanel;
        [SerializeField] private RectTransform _cookwareContentRect;
        [SerializeField] private RectTransform _ingredientsContentRect;
        [SerializeField] private TMPro.TextMeshProUGUI _noIngredientSlotsText;
        [SerializeField] private Button _cookButton;
        [SerializeField] private TMPro.TextMeshProUGUI _cookButtonText;
        [SerializeField] private Button _quantityIncreaseButton;
        [SerializeField] private Button _quantityDecreaseButton;
        [SerializeField] private Button _quantityAllButton;
        [SerializeField] private TMPro.TextMeshProUGUI _quantityText;
        [SerializeField] private GameObject _inventoryItemUiPrefab;
        [SerializeField] private Slider _durationSlider;
        [SerializeField] private SkillProgressUIComponent _skillProgressUi;

        /// <summary>
        /// Cached in Start. It supplies every audio event this window plays.
        /// </summary>
        private ResourceManager _resourceManager;

        /// <summary>
        /// Looked up in Start on the slider's own GameObject. Update fades it between 1 and 0.1
        /// depending on whether cooking is running.
        /// </summary>
        private CanvasGroup _durationSliderCanvasGroup;
        /// <summary>
        /// Set when cooking begins and again after each finished iteration. Update shows the
        /// seconds since then, clamped to 0..1, on the duration slider.
        /// </summary>
        private float _cookStartTime;
        private bool _isCooking;

        /// <summary>
        /// The chosen quantity, kept at or below _maxCookQuantity by SetCookQuantity. It is sent
        /// with CookingBeginRequestPacket.
        /// </summary>
        private uint _currentCookQuantity;
        private uint _maxCookQuantity;
        /// <summary>
        /// Set from the server's begin packet. It is used to work out how many iterations remain
        /// and to detect the last finish packet.
        /// </summary>
        private uint _targetQuantity;
        private PlayerCharacter _localPlayerState;


        /// <summary>
        /// Used only as the world position of the sounds this window plays.
        /// </summary>
        private NetworkEntityComponent _stationEntity;
        private int _currentCookwareSlots;
        /// <summary>
        /// Starts from Init and is then overwritten by every add and remove reply from the server.
        /// Refresh hides and empties the slots past this count.
        /// </summary>
        private int _currentIngredientSlots;
        private Skill _skill;
        /// <summary>
        /// Number of filled ingredient slots. It goes up in AddItemToSlot, down on removal and in
        /// Refresh's clearing, and back to zero when the job finishes.
        /// </summary>
        private int _ingredientCount;
        private InventoryUIComponent _inventoryUi;
        /// <summary>
        /// Construct always builds exactly this many slots of each kind. Refresh and the finish
        /// handler index the lists up to these limits.
        /// </summary>
        private const int MaxCookwareSlots = 4;
        private const int MaxIngredientSlots = 4;


        private List<InventoryItemUIComponent> _cookwareItemSlots = new List<InventoryItemUIComponent>();
        private List<InventoryItemUIComponent> _ingredientItemSlots = new List<InventoryItemUIComponent>();
        /// <summary>
        /// Maps each filled slot UI to the bag slot its item came from, so the bag slot can be
        /// unlocked when the slot is emptied. Dictionary.Add throws on a key that is already
        /// present, so an entry must be removed whenever its slot is cleared.
        /// </summary>
        private Dictionary<InventoryItemUIComponent, byte> _bagSlotMap = new Dictionary<InventoryItemUIComponent, byte>();

        /// <summary>
        /// Indexed by bag slot. This array marks every bag slot locked for the job, cookware and
        /// ingredients alike. Close unlocks all of them.
        /// </summary>
        private bool[] _lockedBagSlots = new bool[InventoryUIComponent.MaxInventoryItems];
        /// <summary>
        /// Marks only bag slots that hold ingredients. When a job finishes, these are unlocked
        /// while cookware bag slots stay locked until Close.
        /// </summary>
        private bool[] _lockedIngredientBagSlots = new bool[InventoryUIComponent.MaxInventoryItems];

        /// <summary>
        /// Builds the title from the enum name and the player's level, for example "Mining (Level
        /// 3)".
        /// </summary>
        private void RefreshTitle()
        {
            var skillLevel = _localPlayerState.GetSkillLevel(_skill);
            _titleText.text = $"{Enum.GetName(typeof(Skill), _skill)} (Level {skillLevel})";
        }

        /// <summary>
        /// Tokens returned by AddEventListener. OnDestroy needs them to unsubscribe exactly these
        /// handlers.
        /// </summary>
        private Guid _onSkillLevelGainedEventListenerGuid;
        private Guid _cookingAddItemInputEventListenerGuid;
        private Guid _cookingRemoveItemInputEventListenerGuid;
        private Guid _onLocalPlayerInventoryRefreshedEventListenerGuid;

        private void Start()
        {
            _resourceManager = UnitySingleton<ResourceManager>.Instance;

            var evtMgr = UnitySingleton<EventManager>.Instance;
            _onSkillLevelGainedEventListenerGuid = evtMgr.AddEventListener<OnSkillLevelGainedEvent>(OnSkillLevelGained);
            _cookingAddItemInputEventListenerGuid = evtMgr.AddEventListener<CookingAddItemInputEvent>(OnCookingAddItemInput);
            _cookingRemoveItemInputEventListenerGuid = evtMgr.AddEventListener<CookingRemoveItemInputEvent>(OnCookingRemoveItemInput);
            _onLocalPlayerInventoryRefreshedEventListenerGuid = evtMgr.AddEventListener<OnLocalPlayerInventoryRefreshedEvent>(OnLocalPlayerInventoryRefreshed);

            _durationSliderCanvasGroup = _durationSlider.gameObject.GetComponent<CanvasGroup>();
        }

        private void OnDestroy()
        {
            // Removal is skipped when the manager no longer exists.
            if (UnitySingleton<EventManager>.InstanceExists)
            {
                UnitySingleton<EventManager>.Instance.RemoveEventListener<OnSkillLevelGainedEvent>(_onSkillLevelGainedEventListenerGuid);
                UnitySingleton<EventManager>.Instance.RemoveEventListener<CookingAddItemInputEvent>(_cookingAddItemInputEventListenerGuid);
                UnitySingleton<EventManager>.Instance.RemoveEventListener<CookingRemoveItemInputEvent>(_cookingRemoveItemInputEventListenerGuid);
                UnitySingleton<EventManager>.Instance.RemoveEventListener<OnLocalPlayerInventoryRefreshedEvent>(_onLocalPlayerInventoryRefreshedEventListenerGuid);
            }
        }

        /// <summary>
        /// Destroys any slot objects left from an earlier opening and builds fresh slots. Each slot
        /// is told its index and kind, so drops and clicks on it can report where they happened.
        /// Unity's Destroy takes effect at the end of the frame, but the lists are replaced, so the
        /// old objects are no longer referenced.
        /// </summary>
        private void Construct()
        {
            _bagSlotMap.Clear();

            // Cookware panel
            foreach (Transform child in _cookwareContentRect)
            {
                UnityEngine.Object.Destroy(child.gameObject);
            }

            _cookwareItemSlots = new List<InventoryItemUIComponent>();
            for (byte i = 0; i < MaxCookwareSlots; i++)
            {
                var itemUiGo = Instantiate(_inventoryItemUiPrefab, Vector3.zero, Quaternion.identity);
                // Passing false keeps the prefab's local layout, so the layout group under the
                // content rect positions it.
                itemUiGo.transform.SetParent(_cookwareContentRect, false);

                var itemUi = itemUiGo.GetComponent<InventoryItemUIComponent>();
                // The byte index becomes the slot's Slot value. AddItemToSlot later sends it to
                // the server as DestSlot.
                itemUi.InitializeCookingItem(this, i, CookingSlotType.Cookware);
                _cookwareItemSlots.Add(itemUi);
            }

            foreach (Transform child in _ingredientsContentRect)
            {
                UnityEngine.Object.Destroy(child.gameObject);
            }

            _ingredientItemSlots = new List<InventoryItemUIComponent>();
            for (byte i = 0; i < MaxIngredientSlots; i++)
            {
                var itemUiGo = Instantiate(_inventoryItemUiPrefab, Vector3.zero, Quaternion.identity);
                itemUiGo.transform.SetParent(_ingredientsContentRect, false);

                var itemUi = itemUiGo.GetComponent<InventoryItemUIComponent>();
                itemUi.InitializeCookingItem(this, i, CookingSlotType.Ingredient);
                _ingredientItemSlots.Add(itemUi);
            }

            Refresh();
        }

        /// <summary>
        /// Hides the whole cookware panel when the station has no cookware slots, and otherwise
        /// shows only the first _currentCookwareSlots slots. Ingredient slots past the current
        /// count are hidden and emptied. For example, if the server drops the count from 3 to 2
        /// while slot 2 holds an item, that slot is cleared, _ingredientCount falls by one, and its
        /// bag slot is unlocked.
        /// </summary>
        private void Refresh()
        {
            if (_currentCookwareSlots == 0)
            {
                _cookwarePanel.gameObject.SetActive(false);
            }
            else
            {
                for (byte i = 0; i < MaxCookwareSlots; i++)
                {
                    _cookwareItemSlots[i].gameObject.SetActive(i < _currentCookwareSlots);
                }

                _cookwarePanel.gameObject.SetActive(true);
            }

            for (byte i = 0; i < MaxIngredientSlots; i++)
            {
                var itemUi = _ingredientItemSlots[i];
                itemUi.gameObject.SetActive(i < _currentIngredientSlots);
                if (i >= _currentIngredientSlots)
                {
                    // Update item UI clear in case server is unlocking a disabled slot
                    if (itemUi.Item.Resource != null)
                    {
                        itemUi.Clear();
                        _ingredientCount--;
                        // A slot that shows an item but has no map entry is still cleared and
                        // counted down; it just has no bag slot to unlock.
                        if (_bagSlotMap.TryGetValue(itemUi, out byte bagSlot))
                        {
                            _lockedBagSlots[bagSlot] = false;
                            _lockedIngredientBagSlots[bagSlot] = false;
                            UnitySingleton<UIManager>.Instance.InventoryUI.UnlockSlot(bagSlot);
                        }
                        _bagSlotMap.Remove(itemUi);
                    }
                }
            }
        }
        /// <summary>
        /// Button and slider states are recomputed every frame from the fields, not when those
        /// fields change.
        /// </summary>
        private void Update()
        {
            _cookButton.interactable = _ingredientCount > 0 && !_isCooking;
            _ingredientsContentRect.gameObject.SetActive(_currentIngredientSlots > 0);
            _noIngredientSlotsText.gameObject.SetActive(_currentIngredientSlots == 0);

            // For example, with max 5 and current 3, all three quantity buttons work. At current
            // 5, only decrease stays enabled. At current 1, decrease is disabled, so
            // SetCookQuantity never receives 1 - 1 from the button while it is disabled.
            _quantityDecreaseButton.interactable = _currentCookQuantity > 1 && !_isCooking;
            _quantityIncreaseButton.interactable = _currentCookQuantity < _maxCookQuantity && !_isCooking;
            _quantityAllButton.interactable = _currentCookQuantity != _maxCookQuantity && !_isCooking;

            // The slider value is elapsed seconds clamped to 1, so it stops at 1 one second after
            // each start, whatever the real duration.
            _durationSlider.value = _isCooking ? Mathf.Clamp(Time.time - _cookStartTime, 0, 1f) : 0f;
            _durationSliderCanvasGroup.alpha = _isCooking ? 1f : 0.1f;
        }

        /// <summary>
        /// Lowers the current quantity when it meets or exceeds the new maximum, but never raises
        /// it. For example, current 4 with a new max of 2 gives current 2, while current 1 with a
        /// new max of 5 stays at 1.
        /// </summary>
        private void SetMaxCookQuantity(uint maxCookQuantity)
        {
            _maxCookQuantity = maxCookQuantity;
            if (_currentCookQuantity >= _maxCookQuantity)
            {
                SetCookQuantity(_maxCookQuantity);
            }
        }

        /// <summary>
        /// Resets the per-opening state and opens the inventory window locked in cooking mode. It
        /// then builds the slots, refreshes them and sets the title. The skill decides both the
        /// progress bar and the button wording.
        /// </summary>
        public void Init(NetworkEntityComponent stationEntity, byte cookwareSlots, byte ingredientSlots, Skill skill)
        {
            _localPlayerState = UnitySingleton<WorldManager>.Instance.LocalPlayer;
            _stationEntity = stationEntity;
            _currentCookwareSlots = cookwareSlots;
            _currentIngredientSlots = ingredientSlots;
            _skill = skill;

            _skillProgressUi.SetSkill(_skill);

            _ingredientCount = 0;
            // Only the Mining skill switches the button to "Smelt". Every other skill shows
            // "Cook".
            if (_skill == Skill.Mining)
            {
                _cookButtonText.text = "Smelt";
            }
            else
            {
                _cookButtonText.text = "Cook";
            }

            // The maximum is set before the quantity, because SetCookQuantity clamps to the
            // current maximum. If the earlier maximum were 0, setting the quantity first would
            // leave it at 0.
            SetMaxCookQuantity(1);
            SetCookQuantity(1);

            _inventoryUi = UnitySingleton<UIManager>.Instance.InventoryUI;

            Vector2 position = new Vector2(630, -190);
            _inventoryUi.LockWindowAndOpen(position, InventoryLockType.Cooking);

            _isCooking = false;
            _cookStartTime = 0f;

            Construct();
            Refresh();
            RefreshTitle();
        }

        /// <summary>
        /// Sends the close request only while open, so a repeated call sends no second packet. It
        /// then closes locally without waiting for a reply.
        /// </summary>
        public override void CloseRequest()
        {
            if (!IsOpen) return;

            UnitySingleton<NetworkManager>.Instance.QueueOutgoingPacket(new CookingCloseRequestPacket());
            Close();
        }

        /// <summary>
        /// Unlocks every bag slot still marked in _lockedBagSlots, covering both cookware and
        /// ingredients. It then releases the inventory window's lock and closes that window.
        /// </summary>
        public override void Close()
        {
            base.Close();

            for (byte i = 0; i < _lockedBagSlots.Length; i++)
            {
                if (_lockedBagSlots[i])
                {
                    UnitySingleton<UIManager>.Instance.InventoryUI.UnlockSlot(i);
                }
            }

            _inventoryUi.UnlockWindow();
            UnitySingleton<UIManager>.Instance.CloseWindow(_inventoryUi);
        }

        /// <summary>
        /// Rejects a drop onto an occupied slot with the error sound. Otherwise it accepts tools
        /// into cookware slots and ingredients into ingredient slots. Any other pairing sends
        /// nothing and plays no sound, but Refresh still runs.
        /// </summary>
        public void HandleDroppedItem(InventoryItemUIComponent sourceItemUI, InventoryItemUIComponent targetItemUI)
        {
            // A slot that holds an item takes no other
            if (targetItemUI.Item.Resource != null)
            {
                _resourceManager.ErrorBoopAudioEvent.Play(_stationEntity.transform.position);
                return;
            }

            // Cookware slots take tools
            if (targetItemUI.CookingSlot == CookingSlotType.Cookware && sourceItemUI.Item.Resource.ItemType.HasFlag(ItemType.Tool))
            {
                AddItemToSlot(CookingSlotType.Cookware, sourceItemUI.Slot, targetItemUI.Slot, targetItemUI, sourceItemUI.Item.Resource);
            }

            // Ingredient slots take ingredients
            if (targetItemUI.CookingSlot == CookingSlotType.Ingredient && sourceItemUI.Item.Resource.ItemType.HasFlag(ItemType.Ingredient))
            {
                AddItemToSlot(CookingSlotType.Ingredient, sourceItemUI.Slot, targetItemUI.Slot, targetItemUI, sourceItemUI.Item.Resource);
            }

            Refresh();
        }

        /// <summary>
        /// Marks cooking as started before the server answers, so Update disables the buttons and
        /// starts the slider at once. The server's finish packet is what clears the flag.
        /// </summary>
        public void OnClickBeginCooking()
        {
            _isCooking = true;
            _cookStartTime = Time.time;
            UnitySingleton<NetworkManager>.Instance.QueueOutgoingPacket(new CookingBeginRequestPacket
            {
                CookQuantity = _currentCookQuantity
            });
        }

        /// <summary>
        /// Ignored while cooking. Otherwise it sends the add request, then shows the item with
        /// quantity 1 before any reply arrives. The bag slot itself is locked only when the
        /// server's CookingAddItemPacket comes back. The target slot must be empty and unmapped, or
        /// the map's Add throws.
        /// </summary>
        public void AddItemToSlot(CookingSlotType slotType, byte srcBagSlot, byte destSlot, InventoryItemUIComponent itemUI, ItemResource itemResource)
        {
            if (_isCooking)
            {
                // Do not allow if cooking
                return;
            }

            UnitySingleton<NetworkManager>.Instance.QueueOutgoingPacket(new CookingAddItemRequestPacket
            {
                CookingSlotType = slotType,
                DestSlot = destSlot,
                SrcBagSlot = srcBagSlot
            });

            // Update the ui item immediately
            var invItem = new InventoryItem
            {
                Resource = itemResource,
                Quantity = 1,
                PropertyBag = new ItemPropertyBag()
            };

            itemUI.SetItem(invItem, 0);

            if (slotType == CookingSlotType.Ingredient)
            {
                _ingredientCount++;
                _resourceManager.CookingMoveIngredientAudioEvent.Play(_stationEntity.transform.position);
            }
            else
            {
                _resourceManager.CookingMoveCookwareAudioEvent.Play(_stationEntity.transform.position);
            }

            _bagSlotMap.Add(itemUI, srcBagSlot);
        }

        /// <summary>
        /// Picks the slot list for the kind and rejects an item whose resource Id is already in
        /// that list. It then places the item in the first empty slot within the current capacity.
        /// For example, with two ingredient slots both filled, the loop reaches index 2, which is
        /// at least 2, and plays the error sound. If all four slots are filled within capacity, it
        /// returns silently.
        /// </summary>
        public void AddItem(CookingSlotType slotType, byte srcBagSlot, ItemResource item)
        {
            IReadOnlyList<InventoryItemUIComponent> itemUIs;
            if (slotType == CookingSlotType.Cookware)
            {
                itemUIs = _cookwareItemSlots;
            }
            else if (slotType == CookingSlotType.Ingredient)
            {
                itemUIs = _ingredientItemSlots;
            }
            else
            {
                Debug.LogWarning($"No item UI for slot type {slotType}");
                return;
            }

            // Prevent duplicates of items already in the job
            foreach (var itemUI in itemUIs)
            {
                if (itemUI.Item.Resource != null)
                {
                    if (itemUI.Item.Resource.Id == item.Id)
                    {
                        _resourceManager.ErrorBoopAudioEvent.Play(_stationEntity.transform.position);
                        Debug.LogWarning("That item is already in the cooking job");
                        return;
                    }
                }
            }

            // Tracks the loop position, so it equals the slot index passed as DestSlot.
            byte itemUISlot = 0;
            foreach (var itemUi in itemUIs)
            {
                if (slotType == CookingSlotType.Ingredient && itemUISlot >= _currentIngredientSlots)
                {
                    // Hit max ingredient slots
                    _resourceManager.ErrorBoopAudioEvent.Play(_stationEntity.transform.position);
                    return;
                }

                if (slotType == CookingSlotType.Cookware && itemUISlot >= _currentCookwareSlots)
                {
                    // Hit max cookware slots
                    _resourceManager.ErrorBoopAudioEvent.Play(_stationEntity.transform.position);
                    return;
                }

                if (itemUi.Item.Resource == null)
                {
                    AddItemToSlot(slotType, srcBagSlot, itemUISlot, itemUi, item);
                    return;
                }

                itemUISlot++;
            }
        }

        /// <summary>
        /// Ignored while cooking. Otherwise it empties the slot and unlocks the bag slot locally
        /// before sending the request. The server's remove reply unlocks the same bag slot again
        /// and updates the counts. Only ingredient removals lower _ingredientCount.
        /// </summary>
        public void RemoveItemFromSlot(CookingSlotType cookingSlotType, byte slot, byte destBagSlot)
        {
            if (_isCooking)
            {
                // Do not allow if cooking
                return;
            }

            InventoryItemUIComponent itemUI;
            if (cookingSlotType == CookingSlotType.Cookware)
            {
                itemUI = _cookwareItemSlots[slot];
                _cookwareItemSlots[slot].Clear();
                _resourceManager.CookingMoveCookwareAudioEvent.Play(_stationEntity.transform.position);
            }
            else
            {
                itemUI = _ingredientItemSlots[slot];
                _ingredientCount--;
                _ingredientItemSlots[slot].Clear();
                _resourceManager.CookingMoveIngredientAudioEvent.Play(_stationEntity.transform.position);
            }
            _bagSlotMap.Remove(itemUI);

            _lockedBagSlots[destBagSlot] = false;
            _lockedIngredientBagSlots[destBagSlot] = false;
            UnitySingleton<UIManager>.Instance.InventoryUI.UnlockSlot(destBagSlot);

            UnitySingleton<NetworkManager>.Instance.QueueOutgoingPacket(new CookingRemoveItemRequestPacket
            {
                CookingSlotType = cookingSlotType,
                Slot = slot
            });

            Refresh();
        }

        public void OnClickIncreaseQuantity()
        {
            SetCookQuantity(_currentCookQuantity + 1);
        }

        public void OnClickDecreaseQuantity()
        {
            SetCookQuantity(_currentCookQuantity - 1);
        }

        public void OnClickAllQuantity()
        {
            SetCookQuantity(_maxCookQuantity);
        }

        /// <summary>
        /// The uint is passed to Mathf.Clamp's float overload and clamped to 0..max. For example, 7
        /// with a max of 5 shows 5.
        /// </summary>
        public void SetCookQuantity(uint quantity)
        {
            _currentCookQuantity = (uint)Mathf.Clamp(quantity, 0, _maxCookQuantity);
            _quantityText.text = _currentCookQuantity.ToString();
        }

        /// Received from server, lock the bag slot and update properties
        public void HandleCookingAddItemPacket(CookingAddItemPacket pckt)
        {
            UnitySingleton<UIManager>.Instance.InventoryUI.LockSlot(pckt.SrcBagSlot);
            _lockedBagSlots[pckt.SrcBagSlot] = true;
            if (pckt.CookingSlotType == CookingSlotType.Ingredient)
            {
                _lockedIngredientBagSlots[pckt.SrcBagSlot] = true;
            }

            _currentIngredientSlots = pckt.IngredientSlots;
            SetMaxCookQuantity(pckt.MaxCookQuantity);

            Refresh();
        }

        /// Received from server, unlock the bag slot and update properties
        public void HandleCookingRemoveItemPacket(CookingRemoveItemPacket pckt)
        {
            UnitySingleton<UIManager>.Instance.InventoryUI.UnlockSlot(pckt.DestBagSlot);
            _lockedBagSlots[pckt.DestBagSlot] = false;

            if (pckt.CookingSlotType == CookingSlotType.Ingredient)
            {
                _lockedIngredientBagSlots[pckt.DestBagSlot] = false;
            }

            _currentIngredientSlots = pckt.IngredientSlots;
            SetMaxCookQuantity(pckt.MaxCookQuantity);

            Refresh();
        }

        /// Received from server
        public void HandleCookingBeginPacket(CookingBeginPacket pckt)
        {
            _resourceManager.CookingSuccessAudioEvent.Play(_stationEntity.transform.position);
            _targetQuantity = pckt.TargetQuantity;
        }

        /// Received from server
        public void HandleCookingFinishPacket(CookingFinishPacket pckt)
        {
            if (pckt.CurrentQuantity == 0 || pckt.CurrentQuantity == _targetQuantity)
            {
                // Server has finished cooking
                for (byte i = 0; i < _lockedIngredientBagSlots.Length; i++)
                {
                    if (_lockedIngredientBagSlots[i])
                    {
                        UnitySingleton<UIManager>.Instance.InventoryUI.UnlockSlot(i);
                        _lockedIngredientBagSlots[i] = false;
                        _lockedBagSlots[i] = false;
                    }
                }

                for (byte i = 0; i < MaxIngredientSlots; i++)
                {
                    var itemUI = _ingredientItemSlots[i];
                    itemUI.Clear();
                    _bagSlotMap.Remove(itemUI);
                }

                _ingredientCount = 0;
                // A maximum of 1 pulls a larger current quantity down to 1. A current quantity of
                // 0 stays 0.
                SetMaxCookQuantity(1);

                _isCooking = false;
            }
            else
            {
                // Server has completed the next iteration of the cooking job
                _resourceManager.CookingSuccessAudioEvent.Play(_stationEntity.transform.position);

                _cookStartTime = Time.time;
                SetCookQuantity(_targetQuantity - pckt.CurrentQuantity);
            }

            // The status is checked after either branch. Burnt plays its own sound, and any status
            // other than Success or Burnt logs a warning and plays the error sound.
            if (pckt.Status == CookingStatus.Burnt)
            {
                _resourceManager.CookingBurntAudioEvent.Play(_stationEntity.transform.position);
            }
            else if (pckt.Status != CookingStatus.Success)
            {
                Debug.LogWarning($"Cooking failed: {pckt.Status}");
                _resourceManager.ErrorBoopAudioEvent.Play(_stationEntity.transform.position);
            }
        }

        private void OnSkillLevelGained(OnSkillLevelGainedEvent e)
        {
            if (!IsOpen) return;

            RefreshTitle();
        }

        private void OnCookingAddItemInput(CookingAddItemInputEvent e)
        {
            AddItem(e.CookingSlotType, e.SrcBagSlot, e.Item);
        }

        /// <summary>
        /// Finds the bag slot through _bagSlotMap. The dictionary indexer throws if the addressed
        /// slot has no entry, so the event must name a filled slot.
        /// </summary>
        private void OnCookingRemoveItemInput(CookingRemoveItemInputEvent e)
        {
            InventoryItemUIComponent itemUI;
            if (e.CookingSlotType == CookingSlotType.Cookware)
            {
                itemUI = _cookwareItemSlots[e.SrcCookingSlot];
            }
            else
            {
                itemUI = _ingredientItemSlots[e.SrcCookingSlot];
            }

            var bagSlot = _bagSlotMap[itemUI];

            RemoveItemFromSlot(e.CookingSlotType, e.SrcCookingSlot, bagSlot);
        }

        /// <summary>
        /// Works out how many full cycles the inventory can supply. Each pass takes one unit of
        /// every filled ingredient from the first matching inventory slot, and a pass that cannot
        /// find an ingredient is undone and ends the loop. For example, with ingredients A and B
        /// and inventory A×3 and B×2, passes 1 and 2 succeed and pass 3 finds no B, giving 2. An
        /// empty inventory gives 0.
        /// </summary>
        private void OnLocalPlayerInventoryRefreshed(OnLocalPlayerInventoryRefreshedEvent e)
        {
            if (_isCooking || _ingredientCount == 0)
            {
                return;
            }

            uint maxCookQuantity = 0;
            // A separate dictionary, so removing keys during the simulation leaves
            // _inventoryUi.Items' keys untouched. The loop also ends when every entry has been
            // used up after a complete pass.
            Dictionary<byte, InventoryItem> itemsToRemove = new Dictionary<byte, InventoryItem>(_inventoryUi.Items);

            while (itemsToRemove.Count > 0)
            {
                maxCookQuantity++;
                bool isIngredientInSlots = false;

                foreach (var itemUi in _ingredientItemSlots)
                {
                    if (itemUi.Item.Resource == null)
                    {
                        continue;
                    }

                    isIngredientInSlots = true;

                    bool itemFound = false;
                    byte slotToRemove = 0;

                    foreach (var invItemPair in itemsToRemove)
                    {
                        var slot = invItemPair.Key;
                        var itemId = invItemPair.Value.Resource.Id;
                        var quantity = invItemPair.Value.Quantity;

                        if (itemUi.Item.Resource.Id != itemId)
                        {
                            continue;
                        }

                        // Reserve one count of this item for one cooking cycle.
                        if (quantity < 1)
                        {
                            continue;
                        }

                        slotToRemove = slot;
                        itemFound = true;
                        break;
                    }

                    if (!itemFound)
                    {
                        maxCookQuantity--;
                        itemsToRemove.Clear();
                        break;
                    }

                    // Remove counted items from the fake inventory for this pass of the cooking job
                    var itemInSlot = itemsToRemove[slotToRemove];
                    // The reduced item is stored back under the same key. A slot whose last unit
                    // is taken is dropped, so later passes look in other slots.
                    if (itemInSlot.Quantity > 1)
                    {
                        itemInSlot.Quantity -= 1;
                        itemsToRemove.Remove(slotToRemove);
                        itemsToRemove.Add(slotToRemove, itemInSlot);
                    }
                    else
                    {
                        itemsToRemove.Remove(slotToRemove);
                    }
                }

                // Cannot trigger after the early return for zero ingredients. It undoes the pass
                // and stops the loop if every ingredient slot turns out empty.
                if (!isIngredientInSlots)
                {
                    maxCookQuantity--;
                    itemsToRemove.Clear();
                }
            }

            SetMaxCookQuantity(maxCookQuantity);
        }

        /// <summary>
        /// Overridden with an empty body, so a drop on the window itself does nothing and the base
        /// class's drop handling is not run.
        /// </summary>
        public override void OnDrop(PointerEventData eventData) { }
    }
}
