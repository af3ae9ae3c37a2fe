/*
 * A Unity UI slot that shows one inventory item and turns pointer input into item actions. It
 * draws the item's icon and a name label with the quantity, a durability tag and a barter price.
 * One of the Initialize methods binds the slot to a host window: inventory, bank, barter, cooking
 * or character equipment. SetItem then rebuilds the list of allowed interactions from that host
 * and the item's type, and sorts it so the first entry is the left-click action. Right click opens
 * the interaction menu, and drag and drop are routed through the host windows and the UIManager's
 * dragged-object tracking. Update watches durability so the label changes without a new SetItem,
 * and the hover tooltip builds its text on demand through a callback.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using VelteTo.Components;
using VelteTo.Events;
using VelteTo.Managers;
using VelteTo.Network.Packets;
using VelteTo.Resources;
using VelteTo.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace VelteTo.UI
{
    /// <summary>
    /// Per-instance item data. -1 means absent for durability, max_durability and enchantment_id,
    /// because the code tests durability &gt;= 0, max_durability &gt; 0 and enchantment_id &gt;= 0.
    /// </summary>
    [Serializable]
    public class ItemPropertyBag
    {
        public string creator;
        public int durability = -1;
        public int max_durability = -1;
        public long enchantment_id = -1;
    }

    /// <summary>
    /// Value type, so the Item property hands out a copy. Code that changes one field copies Item,
    /// edits the copy and assigns it back. A null Resource marks an empty slot, which IsOccupied
    /// relies on.
    /// </summary>
    public struct InventoryItem
    {
        public ItemResource Resource { get; set; }
        public uint Quantity { get; set; }
        public ItemPropertyBag PropertyBag { get; set; }
    }

    /// <summary>
    /// Implements the Unity EventSystem drag, drop and pointer interfaces, so the EventSystem calls
    /// these handlers directly for this slot's GameObject.
    /// </summary>
    public class InventoryItemUIComponent : MonoBehaviour,
        IBeginDragHandler,
        IDragHandler,
        IEndDragHandler,
        IDropHandler,
        IPointerDownHandler,
        IPointerUpHandler,
        IPointerEnterHandler,
        IPointerExitHandler
    {
        [SerializeField]
        private TextMeshProUGUI _nameText;

        [SerializeField]
        private TextMeshProUGUI _placeholderText;

        [SerializeField]
        private RawImage _itemIconImage;

        [SerializeField]
        private Image _highlightImage;

        /// <summary>
        /// The non-null host decides behaviour. SetItem tests them in the order inventory, bank,
        /// barter, cooking, character, and OnDrop tests inventory, bank, cooking, so the first
        /// non-null host in that order wins.
        /// </summary>
        public InventoryUIComponent HostInventory { get; private set; }
        public BankInventoryUIComponent HostBankInventory { get; private set; }
        public BarterUIComponent HostBarter { get; private set; }
        public BarterInventoryItemArea BarterArea { get; private set; }
        public CookingUIComponent HostCooking { get; private set; }
        public CookingSlotType CookingSlot { get; private set; }
        public CharacterUIComponent HostCharacterWindow { get; private set; }
        /// <summary>
        /// Set only by InitializeEquipmentItem. OnClickUnequip reads .Value, which throws if this
        /// is not an equipment slot.
        /// </summary>
        public ItemSlot? EquipmentSlot { get; private set; }

        /// <summary>
        /// Colour restored when the quantity drops to zero. Barter currency items override it with
        /// yellow.
        /// </summary>
        private Color _defaultNameTextColor = Color.white;
        /// <summary>
        /// Index used in host calls and in bank packets. Equipment slots always use 0.
        /// </summary>
        public byte Slot { get; private set; }
        public InventoryItem Item { get; private set; }
        public bool IsLocked { get; private set; }
        /// <summary>
        /// Shown as a coin price after the name, but only when a barter host is set and the item is
        /// tradeable.
        /// </summary>
        public uint BarterValue { get; private set; }
        public IReadOnlyList<ItemInteractionType> SupportedInteractions => _supportedInteractions;
        public bool IsBeingDragged { get; private set; }
        public bool IsOccupied => Item.Resource != null;

        private HoverTooltipUIComponent _hoverTooltip;
        private RectTransform _rectTransform;
        private CanvasGroup _canvasGroup;
        private bool _isRightClickDown;
        private List<ItemInteractionType> _supportedInteractions = new List<ItemInteractionType>();
        private PlayerInputComponent _localPlayerController;
        /// <summary>
        /// Last durability seen by Update. Resetting it to -1 in SetItem makes the next frame
        /// recompute the factor for any real durability.
        /// </summary>
        private int _lastDurability = -1;
        /// <summary>
        /// durability divided by max_durability. At or below 0.25 armor and weapons get "(broken)",
        /// and at or below 0.5 they get "(damaged)".
        /// </summary>
        private float _durabilityFactor = 1f;
        /// <summary>
        /// Text shown while the slot is empty. Only InitializeEquipmentItem sets it, from the
        /// slot's UI string.
        /// </summary>
        private string _placeholderString;

        #region Unity Lifecycle

        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
        }

        private void Start()
        {
            _defaultNameTextColor = Color.white;
            // Requires a HoverTooltipUIComponent on the same GameObject. The tooltip calls
            // GetTooltipString itself, so the text is only built when the tooltip asks for it.
            _hoverTooltip = GetComponent<HoverTooltipUIComponent>();
            _hoverTooltip.ShouldUpdateEveryOtherFrame = true;
            _hoverTooltip.GetTooltipString = GetTooltipString;
        }

        private void Update()
        {
            // Disabling the tooltip for empty or dragged slots also keeps GetTooltipString from
            // touching a null Resource.
            _hoverTooltip.IsEnabled = Item.Resource != null && !IsBeingDragged;

            // Polled every frame because PropertyBag is a shared reference whose durability can
            // change between SetItem calls. The label is only rebuilt when the value differs from
            // _lastDurability.
            if (Item.PropertyBag != null)
            {
                if (Item.PropertyBag.durability >= 0)
                {
                    if (Item.PropertyBag.durability != _lastDurability)
                    {
                        _lastDurability = Item.PropertyBag.durability;

                        // With no known maximum, the item counts as fully intact, so no damage tag
                        // is shown.
                        if (Item.PropertyBag.max_durability > 0)
                        {
                            // Float division. 40 of 100 gives 0.4, which shows "(damaged)". 25 of
                            // 100 gives 0.25, which shows "(broken)" because both thresholds are
                            // inclusive.
                            _durabilityFactor = (float)Item.PropertyBag.durability / Item.PropertyBag.max_durability;
                        }
                        else
                        {
                            _durabilityFactor = 1f;
                        }

                        RefreshName();
                    }
                }
            }
        }

        private void OnDisable()
        {
            if (IsBeingDragged)
            {
                UnitySingleton<UIManager>.Instance.ClearDraggedObject();
            }
        }

        /// <summary>
        /// Rebuilds the name label from the current state: placeholder or name, durability tag,
        /// lock styling, then barter price and currency colour, in that order. Lock, Unlock,
        /// SetItem, SetQuantity, Clear and Update all call it.
        /// </summary>
        private void RefreshName()
        {
            // A zero quantity blanks the label and resets its colour. The barter coin slot has
            // quantity 0 but a Resource, so it carries on and writes its name below.
            if (Item.Quantity <= 0)
            {
                _nameText.text = string.Empty;
                _nameText.color = _defaultNameTextColor;
            }

            // The placeholder replaces the name only when both a placeholder string and a
            // placeholder text object exist. Otherwise the name text is left as it is.
            if (Item.Resource == null)
            {
                if (!string.IsNullOrWhiteSpace(_placeholderString))
                {
                    if (_placeholderText != null)
                    {
                        _placeholderText.text = _placeholderString;
                        _placeholderText.gameObject.SetActive(true);
                        _nameText.gameObject.SetActive(false);
                    }
                }

                return;
            }

            // Switches back from the placeholder to the name when an item is present.
            if (_placeholderText != null)
            {
                _nameText.gameObject.SetActive(true);
                _placeholderText.gameObject.SetActive(false);
            }

            _nameText.text = GetItemQuantityAndNameString();

            // The durability tag applies only to items flagged as armor or weapon. Other items
            // ignore _durabilityFactor.
            if (Item.Resource.ItemType.HasFlag(ItemType.Armor) || Item.Resource.ItemType.HasFlag(ItemType.Weapon))
            {
                if (_durabilityFactor <= 0.25)
                {
                    _nameText.text +=
                        " <size=75%><color=" + _durabilityBrokenColorStr + "><b>(broken)</b></color></size>";
                }
                else if (_durabilityFactor <= 0.5)
                {
                    _nameText.text +=
                        " <size=75%><color=" + _durabilityAlmostBrokenColorStr + "><b>(damaged)</b></color></size>";
                }
            }

            // A locked item is shown in italics at half alpha. Only the alpha channel is changed,
            // so the current colour is kept.
            if (IsLocked)
            {
                _nameText.fontStyle = FontStyles.Italic;
                Color c = _nameText.color;
                c.a = 0.5f;
                _nameText.color = c;
            }
            else
            {
                _nameText.fontStyle = FontStyles.Normal;
                Color c = _nameText.color;
                c.a = 1f;
                _nameText.color = c;
            }

            if (HostBarter != null)
            {
                if (Item.Resource.IsTradeable)
                {
                    // For example, a BarterValue of 15 appends " (15 c)" with the number in bold
                    // yellow.
                    _nameText.text += string.Format(" (<color=yellow><b>{0}</b> c</color>)", BarterValue);
                }

                if (Item.Resource.ItemType.HasFlag(ItemType.Currency))
                {
                    _nameText.color = Color.yellow;
                }
            }
        }

        /// <summary>
        /// Builds the label from the item's name and quantity. Quantity 3 gives
        /// "&lt;b&gt;3&lt;/b&gt; " followed by the plural name, or by Name if the plural is empty.
        /// A quantity of 0 or 1 gives Name alone.
        /// </summary>
        private string GetItemQuantityAndNameString()
        {
            string itemName = Item.Resource.Name;
            if (Item.Quantity > 1)
            {
                if (!string.IsNullOrEmpty(Item.Resource.PluralName))
                {
                    itemName = Item.Resource.PluralName;
                }

                return string.Format("<b>{0}</b> {1}", Item.Quantity, itemName);
            }

            // A null Name becomes an empty string here. The plural branch above formats Name as it
            // is.
            return itemName ?? string.Empty;
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Shared tail of the slot-binding initializers. Clear uses _canvasGroup, so every caller
        /// fetches the CanvasGroup before calling this.
        /// </summary>
        public void Init(byte index)
        {
            Slot = index;
            // This can be null. The pointer handlers check for null and do nothing in that case.
            _localPlayerController = UnitySingleton<WorldManager>.Instance.LocalPlayerController;
            Clear();
        }

        public void Initialize(InventoryUIComponent host, byte index)
        {
            _canvasGroup = GetComponent<CanvasGroup>();
            HostInventory = host;
            HostBarter = null;
            Init(index);
        }

        public void InitializeBankItem(BankInventoryUIComponent host, byte index)
        {
            _canvasGroup = GetComponent<CanvasGroup>();
            HostBankInventory = host;
            HostInventory = null;
            HostBarter = null;
            Init(index);
        }

        /// <summary>
        /// The barter area fixes which barter action SetItem offers and where RequestMoveItem moves
        /// the item from.
        /// </summary>
        public void InitializeBarterItem(BarterUIComponent host, byte index, BarterInventoryItemArea barterArea)
        {
            _canvasGroup = GetComponent<CanvasGroup>();
            HostInventory = null;
            HostBarter = host;
            BarterArea = barterArea;
            Init(index);
        }

        public void InitializeCookingItem(CookingUIComponent host, byte index, CookingSlotType cookingSlot)
        {
            _canvasGroup = GetComponent<CanvasGroup>();
            HostInventory = null;
            HostCooking = host;
            CookingSlot = cookingSlot;
            Init(index);
        }

        /// <summary>
        /// Does not call Init, so Slot and the local player controller are not set here, and
        /// OnPointerUp returns early while the controller is null. The coin slot gets quantity 0,
        /// which also keeps OnBeginDrag from starting a drag. The Lock is undone by SetItem's
        /// barter branch if the coin resource is tradeable.
        /// </summary>
        public void InitializeBarterCoinsItem(BarterUIComponent host, ItemResource coinItem)
        {
            _canvasGroup = GetComponent<CanvasGroup>();
            HostBarter = host;

            Lock();
            Clear();
            InventoryItem itemToSet = new InventoryItem()
            {
                Resource = coinItem,
                Quantity = 0,
                PropertyBag = new ItemPropertyBag()
            };
            SetItem(itemToSet, 0);
        }

        /// <summary>
        /// The placeholder string is taken from the equipment slot's UI string, so an empty
        /// equipment slot shows the slot's name.
        /// </summary>
        public void InitializeEquipmentItem(CharacterUIComponent host, ItemSlot equipmentSlot)
        {
            _canvasGroup = GetComponent<CanvasGroup>();
            EquipmentSlot = equipmentSlot;
            HostCharacterWindow = host;
            HostInventory = null;
            HostBarter = null;
            _placeholderString = equipmentSlot.ToUIString();
            Init(0);
        }

        #endregion

        #region State

        /// <summary>
        /// Fills the slot. It expects a non-null Resource, because the host branches and the icon
        /// lookup read it; use Clear for empty slots. It undoes Clear's dimming, resets the
        /// durability cache and rebuilds the interaction list. Examine is always added, and the
        /// other entries depend on the host.
        /// </summary>
        public void SetItem(InventoryItem item, uint barterValue)
        {
            Item = item;
            BarterValue = barterValue;
            _durabilityFactor = 1f;
            _lastDurability = -1;
            _canvasGroup.interactable = true;
            _canvasGroup.alpha = 1f;
            _supportedInteractions.Clear();
            _supportedInteractions.Add(ItemInteractionType.Examine);

            if (HostInventory != null)
            {
                _supportedInteractions.Add(ItemInteractionType.UseOn);

                // The inventory's lock type changes what it offers. Bank gives deposit, Cooking
                // gives add ingredient or cookware by type flags, and None gives drop, equip and
                // eat. Any other lock type leaves only Examine and UseOn.
                if (HostInventory.WindowLockType == InventoryLockType.Bank)
                {
                    _supportedInteractions.Add(ItemInteractionType.BankDeposit);
                }
                else if (HostInventory.WindowLockType == InventoryLockType.Cooking)
                {
                    if (item.Resource.ItemType.HasFlag(ItemType.Ingredient))
                    {
                        _supportedInteractions.Add(ItemInteractionType.AddIngredient);
                    }

                    if (item.Resource.ItemType.HasFlag(ItemType.Tool))
                    {
                        _supportedInteractions.Add(ItemInteractionType.AddCookware);
                    }
                }
                else if (HostInventory.WindowLockType == InventoryLockType.None)
                {
                    _supportedInteractions.Add(ItemInteractionType.Drop);

                    if (item.Resource.IsEquippable)
                    {
                        _supportedInteractions.Add(ItemInteractionType.Equip);
                    }

                    if (item.Resource.ItemType.HasFlag(ItemType.Consumable))
                    {
                        _supportedInteractions.Add(ItemInteractionType.Eat);
                    }
                }
            }
            else if (HostBankInventory != null)
            {
                _supportedInteractions.Add(ItemInteractionType.BankWithdraw);
            }
            else if (HostBarter != null)
            {
                // In barter, tradeable items are unlocked and get the one action that fits their
                // area. Buy and sell also need the host's matching setting. Untradeable items are
                // locked and keep only Examine.
                if (item.Resource.IsTradeable)
                {
                    Unlock();

                    if (BarterArea == BarterInventoryItemArea.ShopperInventory)
                    {
                        if (HostBarter.ItemBuyingEnabled)
                        {
                            _supportedInteractions.Add(ItemInteractionType.BarterBuy);
                        }
                    }
                    else if (BarterArea == BarterInventoryItemArea.ShopperBarter)
                    {
                        _supportedInteractions.Add(ItemInteractionType.BarterRemove);
                    }
                    else if (BarterArea == BarterInventoryItemArea.Shop)
                    {
                        if (HostBarter.ItemSellingEnabled)
                        {
                            _supportedInteractions.Add(ItemInteractionType.BarterSell);
                        }
                    }
                    else if (BarterArea == BarterInventoryItemArea.ShopBarter)
                    {
                        _supportedInteractions.Add(ItemInteractionType.BarterRemove);
                    }
                }
                else
                {
                    Lock();
                }
            }
            else if (HostCooking != null)
            {
                if (item.Resource.ItemType.HasFlag(ItemType.Ingredient))
                {
                    _supportedInteractions.Add(ItemInteractionType.RemoveIngredient);
                }

                if (item.Resource.ItemType.HasFlag(ItemType.Tool))
                {
                    _supportedInteractions.Add(ItemInteractionType.RemoveCookware);
                }
            }
            else if (HostCharacterWindow != null)
            {
                _supportedInteractions.Add(ItemInteractionType.Unequip);
            }

            // Sorts ascending by GetOrdering, so the lowest ordering becomes the left-click
            // default in OnPointerUp. List.Sort is not stable, so equal orderings may come out in
            // either order.
            _supportedInteractions.Sort(
                (x, y) => x.GetOrdering().CompareTo(y.GetOrdering()));

            RefreshName();

            // The icon texture is fetched from the ResourceManager by resource id.
            _itemIconImage.texture = UnitySingleton<ResourceManager>.Instance.GetItemIconTexture(item.Resource.Id);
            _itemIconImage.gameObject.SetActive(true);
        }

        /// <summary>
        /// Copies, edits and reassigns Item because it is a struct. The interaction list and icon
        /// are not rebuilt, and a quantity of 0 does not empty the slot; only Clear does.
        /// </summary>
        public void SetQuantity(uint quantity)
        {
            var tempItem = Item;
            tempItem.Quantity = quantity;
            Item = tempItem;
            RefreshName();
        }

        /// <summary>
        /// Empties the slot: the Resource goes null, the slot is dimmed to 0.25 alpha and becomes
        /// non-interactable, and all interactions are removed. PropertyBag and IsLocked are left
        /// unchanged.
        /// </summary>
        public void Clear()
        {
            var tempItem = Item;
            tempItem.Resource = null;
            tempItem.Quantity = 0;
            Item = tempItem;
            _canvasGroup.interactable = false;
            _canvasGroup.alpha = 0.25f;
            _supportedInteractions.Clear();
            RefreshName();
            _nameText.text = string.Empty;
            _itemIconImage.texture = null;
            _itemIconImage.gameObject.SetActive(false);
        }

        #endregion

        #region Common Item Receive Operations

        /// <summary>
        /// Uses HostInventory, which SetItem only offers Drop for when the inventory has no lock.
        /// </summary>
        public void OnClickDrop(uint quantity)
        {
            HostInventory.OnClickDrop(Slot, quantity);
        }

        public void OnClickExamine()
        {
            UnitySingleton<NetworkManager>.Instance.ItemExamine(Item.Resource.Id);
        }

        #endregion

        #region Inventory Item Receive Operations

        /// <summary>
        /// Equip and Eat both end in the inventory's OnClickUse. The host decides what using the
        /// slot means.
        /// </summary>
        public void OnClickEquip()
        {
            HostInventory.OnClickUse(Slot);
        }

        public void OnClickConsume()
        {
            HostInventory.OnClickUse(Slot);
        }

        #endregion

        #region Barter Item Operations

        /// <summary>
        /// Buy, sell and remove all ask the barter host to move from this slot's area. The
        /// direction comes from BarterArea, not from the method.
        /// </summary>
        public void OnClickBarterBuy(uint quantity)
        {
            HostBarter.RequestMoveItem(BarterArea, Slot, quantity);
        }

        public void OnClickBarterSell(uint quantity)
        {
            HostBarter.RequestMoveItem(BarterArea, Slot, quantity);
        }

        public void OnClickBarterRemove(uint quantity)
        {
            HostBarter.RequestMoveItem(BarterArea, Slot, quantity);
        }

        #endregion

        #region Bank Item Operations

        /// <summary>
        /// Here Slot is read as an inventory slot. In the withdraw packet below it is read as a
        /// bank slot.
        /// </summary>
        public void OnClickBankDeposit(uint quantity)
        {
            UnitySingleton<NetworkManager>.Instance.QueueOutgoingPacket(new BankInventoryDepositRequestPacket()
            {
                SrcInventorySlot = Slot,
                Quantity = quantity
            });
        }

        public void OnClickBankWithdraw(uint quantity)
        {
            UnitySingleton<NetworkManager>.Instance.QueueOutgoingPacket(new BankInventoryWithdrawRequestPacket()
            {
                SrcBankSlot = Slot,
                Quantity = quantity
            });
        }

        #endregion

        #region Equipment Item Operations

        /// <summary>
        /// Throws if EquipmentSlot is null. SetItem only offers Unequip when a character window
        /// host is set.
        /// </summary>
        public void OnClickUnequip()
        {
            HostCharacterWindow.UnequipItem(EquipmentSlot.Value);
        }

        #endregion

        #region IDragHandler interface

        /// <summary>
        /// Uses the same guard as OnBeginDrag, so empty or locked slots never move. The dragged
        /// visual moves by the pointer delta through UIManager.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            if (Item.Quantity == 0 || IsLocked)
            {
                return;
            }

            UnitySingleton<UIManager>.Instance.MoveDraggedObject(eventData.delta);
        }

        /// <summary>
        /// Runs on the slot under the pointer. pointerDrag is the slot being dragged, and a drop
        /// onto itself is ignored. The result depends on which hosts the two slots have: inventory
        /// to inventory and bank to bank move within the host, inventory to cooking goes to the
        /// cooking host, and other pairs only log or do nothing.
        /// </summary>
        public void OnDrop(PointerEventData eventData)
        {
            if (eventData.pointerDrag == gameObject)
            {
                return;
            }

            var droppedItemUi = eventData.pointerDrag.GetComponent<InventoryItemUIComponent>();
            if (droppedItemUi == null)
            {
                return;
            }

            if (HostInventory != null)
            {
                if (droppedItemUi.HostInventory != null)
                {
                    HostInventory.MoveItem(droppedItemUi, this);
                }
                else if (droppedItemUi.HostBankInventory != null)
                {
                    Debug.LogWarning("TODO Moved item to inventory from bank");
                }
            }
            else if (HostBankInventory != null)
            {
                if (droppedItemUi.HostInventory != null)
                {
                    Debug.LogWarning("TODO Moved item from inventory to bank");
                }
                else if (droppedItemUi.HostBankInventory != null)
                {
                    HostBankInventory.MoveItem(droppedItemUi, this);
                }
            }
            else if (HostCooking != null)
            {
                if (droppedItemUi.HostInventory != null)
                {
                    HostCooking.HandleDroppedItem(droppedItemUi, this);
                }
            }

            // The source's drag state and the UIManager's dragged object are cleared whichever
            // branch ran.
            droppedItemUi.IsBeingDragged = false;
            UnitySingleton<UIManager>.Instance.ClearDraggedObject();
        }

        #endregion

        #region IBeginDragHandler interface

        /// <summary>
        /// The slot is dimmed to 0.75 alpha and registered as the dragged object. IsBeingDragged
        /// hides the tooltip and makes OnPointerUp ignore the release, and OnDisable clears the
        /// drag if the slot is disabled mid-drag.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData)
        {
            if (Item.Quantity == 0 || IsLocked)
            {
                return;
            }

            _canvasGroup.alpha = 0.75f;
            UnitySingleton<UIManager>.Instance.SetDraggedObject(gameObject);
            IsBeingDragged = true;
        }

        #endregion

        #region IEndDragHandler interface

        /// <summary>
        /// Uses the same guard as OnBeginDrag. It restores the full alpha that OnBeginDrag lowered.
        /// </summary>
        public void OnEndDrag(PointerEventData eventData)
        {
            if (Item.Quantity == 0 || IsLocked)
            {
                return;
            }

            UnitySingleton<UIManager>.Instance.ClearDraggedObject();
            _canvasGroup.alpha = 1f;
            IsBeingDragged = false;
        }

        #endregion

        #region Lock

        /// <summary>
        /// A lock blocks dragging and limits left clicks to interactions that do not need an
        /// unlocked item. RefreshName restyles the label.
        /// </summary>
        public void Lock()
        {
            IsLocked = true;
            RefreshName();
        }

        public void Unlock()
        {
            IsLocked = false;
            RefreshName();
        }

        #endregion

        #region IPointerDownHandler interface

        /// <summary>
        /// Records a right-button press so OnPointerUp opens the menu only after a right press has
        /// been seen on this slot.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Right)
            {
                _isRightClickDown = true;
            }
        }

        #endregion

        #region IPointerUpHandler interface
        
        /// <summary>
        /// Hex colours for the broken and damaged tags, used by both the name label and the
        /// tooltip.
        /// </summary>
        private const string _durabilityBrokenColorStr = "#FF0044";
        private const string _durabilityAlmostBrokenColorStr = "#F77622";

        /// <summary>
        /// Ignored while dragging, on an empty slot, or with no local player. A right release opens
        /// the interaction menu for this slot. A left release closes the menu and then either
        /// finishes a pending use-on or runs the default action.
        /// </summary>
        public void OnPointerUp(PointerEventData eventData)
        {
            if (IsBeingDragged || Item.Resource == null || _localPlayerController == null)
            {
                return;
            }

            // A use-on sequence is in progress while the controller holds a source slot.
            bool isMidItemComboSequence = _localPlayerController.CurrentItemComboSourceSlot != null;

            if (_isRightClickDown && eventData.button == PointerEventData.InputButton.Right)
            {
                UnitySingleton<UIManager>.Instance.InteractionUI.Open(this);
                return;
            }

            if (eventData.button == PointerEventData.InputButton.Left)
            {
                UnitySingleton<UIManager>.Instance.InteractionUI.Close();

                if (isMidItemComboSequence)
                {
                    OnClickItemInteraction(ItemInteractionType.UseOn, 1);
                    return;
                }

                // Unlocked slots run only the first sorted interaction and stop. Locked slots run
                // every interaction not marked as needing an unlocked item, with no break. For
                // example, a locked barter slot whose list is [Examine] runs Examine only if
                // Examine is not marked that way.
                foreach (var interaction in SupportedInteractions)
                {
                    if (IsLocked)
                    {
                        if (!interaction.IsItemUnlockedRequired())
                        {
                            OnClickItemInteraction(interaction, 1);
                        }
                    }
                    else
                    {
                        OnClickItemInteraction(interaction, 1);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Maps an interaction to its action. The quantity is passed on only for drop, barter and
        /// bank actions; the others ignore it. Read sends a read request packet for this slot.
        /// </summary>
        public void OnClickItemInteraction(ItemInteractionType itemInteraction, uint quantity)
        {
            if (itemInteraction == ItemInteractionType.UseOn)
            {
                // If a source is already chosen, this slot becomes the target and the sequence
                // completes. Otherwise this slot becomes the source and is highlighted.
                if (_localPlayerController.CurrentItemComboSourceSlot != null)
                {
                    UnitySingleton<EventManager>.Instance.TriggerEvent(new ItemComboInputCompleteEvent()
                    {
                        TargetSlotUi = this
                    });
                    return;
                }

                UnitySingleton<EventManager>.Instance.TriggerEvent(new ItemComboInputBeginEvent()
                {
                    SlotUi = this
                });

                if (_highlightImage.gameObject.activeSelf == false)
                {
                    SetIsHighlightEnabled(true);
                }
            }
            else if (itemInteraction == ItemInteractionType.Examine)
            {
                OnClickExamine();
            }
            else if (itemInteraction == ItemInteractionType.Drop)
            {
                OnClickDrop(quantity);
            }
            else if (itemInteraction == ItemInteractionType.Equip)
            {
                OnClickEquip();
            }
            else if (itemInteraction == ItemInteractionType.Unequip)
            {
                OnClickUnequip();
            }
            else if (itemInteraction == ItemInteractionType.Eat)
            {
                OnClickConsume();
            }
            else if (itemInteraction == ItemInteractionType.BarterBuy)
            {
                OnClickBarterBuy(quantity);
            }
            else if (itemInteraction == ItemInteractionType.BarterSell)
            {
                OnClickBarterSell(quantity);
            }
            else if (itemInteraction == ItemInteractionType.BarterRemove)
            {
                OnClickBarterRemove(quantity);
            }
            else if (itemInteraction == ItemInteractionType.BankDeposit)
            {
                OnClickBankDeposit(quantity);
            }
            else if (itemInteraction == ItemInteractionType.BankWithdraw)
            {
                OnClickBankWithdraw(quantity);
            }
            else if (itemInteraction == ItemInteractionType.AddIngredient)
            {
                // Add events carry the bag slot and the item resource. Remove events carry only
                // the cooking slot and its type.
                UnitySingleton<EventManager>.Instance.TriggerEvent(new CookingAddItemInputEvent()
                {
                    CookingSlotType = CookingSlotType.Ingredient,
                    SrcBagSlot = Slot,
                    Item = Item.Resource
                });
            }
            else if (itemInteraction == ItemInteractionType.RemoveIngredient)
            {
                UnitySingleton<EventManager>.Instance.TriggerEvent(new CookingRemoveItemInputEvent()
                {
                    CookingSlotType = CookingSlotType.Ingredient,
                    SrcCookingSlot = Slot,
                });
            }
            else if (itemInteraction == ItemInteractionType.AddCookware)
            {
                UnitySingleton<EventManager>.Instance.TriggerEvent(new CookingAddItemInputEvent()
                {
                    CookingSlotType = CookingSlotType.Cookware,
                    SrcBagSlot = Slot,
                    Item = Item.Resource
                });
            }
            else if (itemInteraction == ItemInteractionType.RemoveCookware)
            {
                UnitySingleton<EventManager>.Instance.TriggerEvent(new CookingRemoveItemInputEvent()
                {
                    CookingSlotType = CookingSlotType.Cookware,
                    SrcCookingSlot = Slot,
                });
            }
            else if (itemInteraction == ItemInteractionType.Read)
            {
                UnitySingleton<NetworkManager>.Instance.QueueOutgoingPacket(
                    new InventoryItemReadRequestPacket()
                    {
                        Slot = Slot
                    });
            }
        }

        #endregion

        #region IPointerEnterHandler interface

        /// <summary>
        /// During a use-on sequence, hovering any slot other than the source reports it as the
        /// hover target. Occupied slots are also highlighted.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_localPlayerController == null)
            {
                return;
            }

            if (_localPlayerController.CurrentItemComboSourceSlot != null &&
                _localPlayerController.CurrentItemComboSourceSlot != this)
            {
                UnitySingleton<EventManager>.Instance.TriggerEvent(new ItemComboInputHoverEvent()
                {
                    SlotUi = this
                });

                if (IsOccupied && _highlightImage.gameObject.activeSelf == false)
                {
                    SetIsHighlightEnabled(true);
                }
            }
        }

        #endregion

        #region IPointerExitHandler interface

        /// <summary>
        /// Clears the hover target, then removes this slot's highlight unless it is the sequence's
        /// source or target, which stay highlighted.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            if (_localPlayerController == null)
            {
                return;
            }

            if (_localPlayerController.CurrentItemComboSourceSlot != null)
            {
                UnitySingleton<EventManager>.Instance.TriggerEvent(new ItemComboInputHoverEvent()
                {
                    SlotUi = null
                });

                // If it's not the target, or the source...
                if (_highlightImage.gameObject.activeSelf &&
                    _localPlayerController.CurrentItemComboTargetSlot != this &&
                    _localPlayerController.CurrentItemComboSourceSlot != this)
                {

                    SetIsHighlightEnabled(false);
                }
            }
        }

        /// <summary>
        /// The highlight is the active state of the image's GameObject. The other handlers read
        /// activeSelf to avoid toggling it again.
        /// </summary>
        public void SetIsHighlightEnabled(bool isEnabled)
        {
            _highlightImage.gameObject.SetActive(isEnabled);
        }

        #endregion

        #region Tooltip

        /// <summary>
        /// Builds rich text from top to bottom: name and quantity, type, slot and stats for
        /// equippable items or healing for consumables, creator, enchantment, durability, then
        /// value. It expects PropertyBag to be non-null.
        /// </summary>
        private string GetTooltipString()
        {
            string returnStr = string.Empty;

            returnStr += $"<b>{GetItemQuantityAndNameString()}</b>\n";
            returnStr += $"{Item.Resource.ItemType}\n";

            if (Item.Resource.IsEquippable)
            {
                returnStr += $"{Item.Resource.Attributes.EquipmentSlot.ToUIString()}\n";

                var armor = Item.Resource.Attributes.Armor;
                var damage = Item.Resource.Attributes.Damage;

                // For example, armor 5 and damage 0 gives "5 armor" followed by a blank line. With
                // both at zero, no stat line is added.
                if (armor > 0 && damage > 0)
                {
                    returnStr += $"{damage} damage, {armor} armor\n\n";
                }
                else if (armor > 0)
                {
                    returnStr += $"{armor} armor\n\n";
                }
                else if (damage > 0)
                {
                    returnStr += $"{damage} damage\n\n";
                }

                if (Item.Resource.Attributes.CanFish)
                {
                    returnStr += "Grants Fishing\n";
                }

                if (Item.Resource.Attributes.CanCastRituals)
                {
                    returnStr += "Grants Ritual Casting\n";
                }

                if (Item.Resource.Attributes.CanBlock)
                {
                    returnStr += "Grants Blocking\n";
                }

                if (Item.Resource.Attributes.CanCraft)
                {
                    returnStr += "Grants Crafting\n";
                }

                if (Item.Resource.Attributes.CanMine)
                {
                    returnStr += "Grants Mining\n";
                }
            }
            else if (Item.Resource.ItemType.HasFlag(ItemType.Consumable))
            {
                if (Item.Resource.Attributes.HealAmount > 0)
                {
                    returnStr += $"Restores {Item.Resource.Attributes.HealAmount} health\n\n";
                }
            }

            if (!string.IsNullOrWhiteSpace(Item.PropertyBag.creator))
            {
                returnStr += $"Created by {Item.PropertyBag.creator}\n";
            }

            // The enchantment name comes from the ResourceManager cache by id. -1 means the item
            // has no enchantment.
            if (Item.PropertyBag.enchantment_id >= 0)
            {
                var enchantment =
                    UnitySingleton<ResourceManager>.Instance.EnchantmentCache.GetEnchantment(
                        Item.PropertyBag.enchantment_id);
                returnStr += $"<color=#0099db>Enchanted with {enchantment.Name}</color>\n";
            }

            if (Item.PropertyBag.durability >= 0)
            {
                string preFontStr = string.Empty;
                string postFontStr = string.Empty;
                string maxDurabilityStr = string.Empty;

                // For example, durability 10 of 50 gives a factor of 0.2, so the number is
                // coloured as broken and followed by " / 50". Without a positive maximum, only the
                // plain number is shown.
                if (Item.PropertyBag.max_durability > 0)
                {
                    maxDurabilityStr = $" / {Item.PropertyBag.max_durability}";

                    float durabilityFactor = (float)Item.PropertyBag.durability / Item.PropertyBag.max_durability;
                    if (durabilityFactor <= 0.25)
                    {
                        preFontStr = "<color=" + _durabilityBrokenColorStr + ">";
                        postFontStr = "</color>";
                    }
                    else if (durabilityFactor <= 0.5)
                    {
                        preFontStr = "<color=" + _durabilityAlmostBrokenColorStr + ">";
                        postFontStr = "</color>";
                    }
                }

                returnStr +=
                    $"Durability: {preFontStr}{Item.PropertyBag.durability}{postFontStr}{maxDurabilityStr}\n";
            }

            // The value line comes last and has no trailing newline.
            if (Item.Resource.IsTradeable)
            {
                returnStr += $"Value: {Item.Resource.Value} coins";
            }

            return returnStr;
        }
        #endregion
    }
}
