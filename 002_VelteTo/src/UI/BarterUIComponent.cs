/*
 * Drives the barter window. Init takes the server's BarterOpenPacket and builds the shopper
 * inventory grid and both barter grids once. It rebuilds the shop grid on every call and fills the
 * cells from a snapshot of the local inventory plus the per-slot values in the packet. The
 * player's moves go out through RequestMoveItem, while MoveItem, UpdateCoinOffers and
 * HandleBarterClosePacket are public entry points that change the cells. Confirm and decline both
 * queue a BarterCloseRequestPacket: decline closes at once, and confirm disables both buttons
 * until a close packet comes back. Slot lists are indexed by byte slot numbers, so the grids must
 * exist before any refresh or move touches them.
 */
using System.Collections.Generic;
using VelteTo.Managers;
using VelteTo.Network.Packets;
using VelteTo.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace VelteTo.UI
{
    public class BarterUIComponent : WindowUIComponent
    {
        /// <summary>
        /// Set only by Init from the packet's BuysItems flag. When it is false, the shopper barter
        /// cells are hidden and the shopper inventory disabled text is shown.
        /// </summary>
        public bool ItemBuyingEnabled { get; private set; }
        /// <summary>
        /// Set only by Init from the packet's SellsItems flag. When it is false, the shop barter
        /// cells are hidden and the shop inventory disabled text is shown.
        /// </summary>
        public bool ItemSellingEnabled { get; private set; }

        [Header("Barter Window")]
        [SerializeField] private GameObject _uiInventoryItemPrefab        = null;
        [SerializeField] private RectTransform _shopperBarterContentRect  = null;
        [SerializeField] private RectTransform _shopBarterContentRect     = null;
        [SerializeField] private Button _confirmButton                    = null;
        [SerializeField] private Button _declineButton                    = null;

        [Header("Shopper Inventory")]
        [SerializeField] private TextMeshProUGUI _shopperInventoryTitleText      = null;
        [SerializeField] private RectTransform _shopperInventoryContentRect      = null;
        [SerializeField] private TextMeshProUGUI _shopperInventoryDisabledText  = null;

        [Header("Shop Inventory")]
        [SerializeField] private TextMeshProUGUI _shopInventoryTitleText      = null;
        [SerializeField] private RectTransform _shopInventoryContentRect      = null;
        [SerializeField] private TextMeshProUGUI _shopInventoryDisabledText  = null;
        
        /// <summary>
        /// Each list holds one cell per slot, added in creation order, so a list index equals the
        /// slot number that was passed to the cell and that packets carry.
        /// </summary>
        private List<InventoryItemUIComponent> _shopperInventoryItemSlots = new List<InventoryItemUIComponent>();
        private List<InventoryItemUIComponent> _shopperBarterItemSlots    = new List<InventoryItemUIComponent>();
        private List<InventoryItemUIComponent> _shopInventoryItemSlots    = new List<InventoryItemUIComponent>();
        private List<InventoryItemUIComponent> _shopBarterItemSlots       = new List<InventoryItemUIComponent>();

        /// <summary>
        /// One coin cell per side, created in ConstructBarterSubWindow ahead of that side's item
        /// cells. UpdateCoinOffers hides it while the offer is zero.
        /// </summary>
        private InventoryItemUIComponent _shopperCoinOfferItemSlot = null;
        private InventoryItemUIComponent _shopCoinOfferItemSlot    = null;

        /// <summary>
        /// A copy of the inventory window's item dictionary, keyed by inventory slot and taken in
        /// each Init. It stays null until the first Init, and RefreshShopperInventorySubWindow
        /// depends on it.
        /// </summary>
        private Dictionary<byte, InventoryItem> _cachedInventory = null;
        
        /// <summary>
        /// Guards the one-time build of the shopper inventory grid and the barter grids, so later
        /// Init calls only refresh them. The shop grid is rebuilt on every Init regardless.
        /// </summary>
        private bool _isConstructed = false;

        /// <summary>
        /// Number of item cells on each barter side, not counting the coin cell.
        /// RefreshBarterSubWindow loops this many times over both barter lists.
        /// </summary>
        private const int MaxBarterItems = 20;

        protected override void Awake()
        {
            // Only forwards to the base window setup; the grids are built later, on the first
            // Init.
            base.Awake();
        }

        /// <summary>
        /// Instantiates a prefab to be shown on-screen that represents a barter slot storing an amount of coins offered
        /// by the shopper or shop
        /// </summary>
        private InventoryItemUIComponent CreateBarterInventoryItemCoinCell(Transform contentRect)
        {
            // Instantiating at the origin and parenting with worldPositionStays set to false keeps
            // the prefab's local layout values under the content rect.
            GameObject shopInventoryItemGo = Instantiate(_uiInventoryItemPrefab, Vector3.zero, Quaternion.identity);
            shopInventoryItemGo.transform.SetParent(contentRect, false);
            InventoryItemUIComponent uiShopInventoryItem = shopInventoryItemGo.GetComponent<InventoryItemUIComponent>();
            
            // Both sides' coin cells use the item resource with id 0 from ResourceManager.
            VelteTo.Resources.ItemResource itemResource = UnitySingleton<ResourceManager>.Instance.GetItem(0);
            
            uiShopInventoryItem.InitializeBarterCoinsItem(this, itemResource);
            return uiShopInventoryItem;
        }

        /// <summary>
        /// Instantiates a prefab to be shown on-screen that represents a barter slot
        /// </summary>
        private InventoryItemUIComponent CreateBarterInventoryItemCell(Transform contentRect, byte i,
            BarterInventoryItemArea area)
        {
            GameObject shopInventoryItemGo = Instantiate(_uiInventoryItemPrefab, Vector3.zero, Quaternion.identity);
            shopInventoryItemGo.transform.SetParent(contentRect, false);
            InventoryItemUIComponent uiShopInventoryItem = shopInventoryItemGo.GetComponent<InventoryItemUIComponent>();
            
            // The cell keeps this window, its slot index and its area. The index matches the
            // cell's position in the list the caller adds it to.
            uiShopInventoryItem.InitializeBarterItem(this, i, area);

            return uiShopInventoryItem;
        }

        /// <summary>
        /// Generates slot UI from cached shopper inventory data
        /// </summary>
        private void ConstructShopperInventorySubWindow()
        {
            // Remove old slots from grid
            foreach (Transform child in _shopperInventoryContentRect)
            {
                // Destroy only takes effect at the end of the frame, so the old children are still
                // present while the new cells are added; only the list is replaced immediately.
                Destroy(child.gameObject);
            }

            // Generate new grid slots
            _shopperInventoryItemSlots = new List<InventoryItemUIComponent>();
            // Always creates MaxInventoryItems cells, whether or not a slot holds an item, so slot
            // numbers from the server can index the list directly.
            for (byte i = 0; i < InventoryUIComponent.MaxInventoryItems; i++)
            {
                BarterInventoryItemArea area = BarterInventoryItemArea.ShopperInventory;
                InventoryItemUIComponent uiShopInventoryItem = CreateBarterInventoryItemCell(_shopperInventoryContentRect, i, area);
                _shopperInventoryItemSlots.Add(uiShopInventoryItem);
            }
        }

        /// <summary>
        /// Refreshes shopper side inventory items/quantities with current data
        /// </summary>
        private void RefreshShopperInventorySubWindow(List<(byte slot, uint value)> shopperInventoryValues)
        {
            // clear shopper inventory slots
            for (byte i = 0; i < InventoryUIComponent.MaxInventoryItems; i++)
            {
                // Every cell is cleared first, so any slot the server list leaves out shows as
                // empty.
                _shopperInventoryItemSlots[i].Clear();
            }       
            
            ResourceManager resourceManager = UnitySingleton<ResourceManager>.Instance;

            // fill in inventory with corresponding items from the values list the server sent
            for (int j = 0; j < shopperInventoryValues.Count; j++)
            {
                var itemValue = shopperInventoryValues[j];
                byte slot = itemValue.slot; 

                // check if the client knows about that inventory item
                if (!_cachedInventory.ContainsKey(slot))
                {
                    // A value for a slot that is missing from the snapshot is logged and skipped
                    // instead of filling a cell with no item.
                    Debug.LogWarning($"Got value for an inventory item the client does not know about in slot {slot}");
                    continue;
                }

                // update item slot
                uint barterValue = itemValue.value;
                InventoryItem item = _cachedInventory[slot];
                // The slot number indexes the list directly, so it must be below
                // MaxInventoryItems. Example: the pair (slot 4, value 30), with an item cached in
                // slot 4, puts that item in cell 4 with a barter value of 30.
                _shopperInventoryItemSlots[slot].SetItem(item, barterValue);
            }
        }
        
        /// <summary>
        /// Generates slot UI from cached shop inventory data
        /// </summary>
        private void ConstructShopInventorySubWindow(List<(long itemId, uint value, uint quantity)> shopItems)
        {
            // Remove old slots from grid
            foreach (Transform child in _shopInventoryContentRect)
            {
                // The shop grid is torn down on every Init because its length follows
                // packet.ShopItems, unlike the fixed-size shopper grid.
                Destroy(child.gameObject);
            }

            // Generate new grid slots
            _shopInventoryItemSlots = new List<InventoryItemUIComponent>();
            
            ResourceManager resourceManager = UnitySingleton<ResourceManager>.Instance;
            for (byte i = 0; i < shopItems.Count; i++)
            {
                long itemId     = shopItems[i].itemId;
                uint quantity   = shopItems[i].quantity;
                uint cost       = shopItems[i].value;

                BarterInventoryItemArea area    = BarterInventoryItemArea.Shop;
                InventoryItemUIComponent uiShopInventoryItem = CreateBarterInventoryItemCell(_shopInventoryContentRect, i, area);
                _shopInventoryItemSlots.Add(uiShopInventoryItem);

                // Shop entries carry only an item id, a quantity and a value, so each one is
                // wrapped in a new InventoryItem with an empty property bag.
                VelteTo.Resources.ItemResource itemResource = resourceManager.GetItem(itemId);
                InventoryItem item = new InventoryItem()
                {
                    Resource = itemResource,
                    Quantity = quantity,
                    PropertyBag = new ItemPropertyBag()
                };
                // The cost from the packet becomes the cell's barter value, which MoveItem passes
                // on when it fills an empty shop barter slot.
                uiShopInventoryItem.SetItem(item, cost);
            }
        }

        /// <summary>
        /// Generates empty barter slots in UI
        /// </summary>
        private void ConstructBarterSubWindow()
        {
            // Remove slots from RectTransform Views
            foreach (Transform child in _shopperBarterContentRect)
            {
                Destroy(child.gameObject);
            }
            foreach (Transform child in _shopBarterContentRect)
            {
                Destroy(child.gameObject);
            }

            // Generate new grid slots
            _shopperCoinOfferItemSlot = CreateBarterInventoryItemCoinCell(_shopperBarterContentRect);
            _shopperBarterItemSlots = new List<InventoryItemUIComponent>();
            for (byte i = 0; i < MaxBarterItems; i++)
            {
                BarterInventoryItemArea area = BarterInventoryItemArea.ShopperBarter;
                InventoryItemUIComponent uiShopInventoryItem = CreateBarterInventoryItemCell(_shopperBarterContentRect, i, area);
                _shopperBarterItemSlots.Add(uiShopInventoryItem);
            }

            _shopCoinOfferItemSlot = CreateBarterInventoryItemCoinCell(_shopBarterContentRect);
            _shopBarterItemSlots = new List<InventoryItemUIComponent>();
            for (byte i = 0; i < MaxBarterItems; i++)
            {
                BarterInventoryItemArea area = BarterInventoryItemArea.ShopBarter;
                InventoryItemUIComponent uiShopInventoryItem = CreateBarterInventoryItemCell(_shopBarterContentRect, i, area);
                _shopBarterItemSlots.Add(uiShopInventoryItem);
            }
        }
        
        /// <summary>
        /// Disables/enables slots depending on selling rights, clears barter slots, refreshes shopper inventory items and updates coin offer windows
        /// </summary>
        private void RefreshBarterSubWindow()
        {
            // The flags cross over: shop barter cells follow ItemSellingEnabled and shopper barter
            // cells follow ItemBuyingEnabled. A cell is cleared only when it is shown; a hidden
            // cell is just deactivated.
            for (int i = 0; i < MaxBarterItems; i++)
            {
                if (ItemSellingEnabled)
                {
                    _shopBarterItemSlots[i].gameObject.SetActive(true);
                    _shopBarterItemSlots[i].Clear();
                }
                else
                {
                    _shopBarterItemSlots[i].gameObject.SetActive(false);
                }
                
                if (ItemBuyingEnabled)
                {
                    _shopperBarterItemSlots[i].gameObject.SetActive(true);
                    _shopperBarterItemSlots[i].Clear();
                }
                else
                {
                    _shopperBarterItemSlots[i].gameObject.SetActive(false);
                }
            }
        }
        
        /// <summary>
        /// STARTING POINT
        /// Called when barter open request is seen and accepted by the server
        /// </summary>
        public void Init(BarterOpenPacket packet) 
        {
            // _titleText comes from the base window.
            _titleText.text = $"Barter ({packet.ShopName})";

            _shopperInventoryTitleText.text = UnitySingleton<WorldManager>.Instance.LocalPlayer.WorldCharacter.Name;
            _shopInventoryTitleText.text    = packet.ShopName;
            
            ItemBuyingEnabled  = packet.BuysItems;
            ItemSellingEnabled = packet.SellsItems;
            
            
            // Building the grids needs only the prefab and the content rects, so it runs on the
            // first Init. It must run before UpdateCoinOffers, which uses the coin cells this step
            // creates.
            if (_isConstructed == false)
            {
                ConstructShopperInventorySubWindow();
                ConstructBarterSubWindow();
                
                _isConstructed = true;
            }
            
            // Copying the dictionary fixes the set of slots for this barter; keys added to or
            // removed from the inventory window's dictionary later do not show up here.
            _cachedInventory = new Dictionary<byte, InventoryItem>(UnitySingleton<UIManager>.Instance.InventoryUI.Items);
            // Resets both coin offers to zero, which also hides both coin cells.
            UpdateCoinOffers(0, 0);
            ConstructShopInventorySubWindow(packet.ShopItems);
            // Must come after the snapshot above, because it looks up each slot in
            // _cachedInventory.
            RefreshShopperInventorySubWindow(packet.InventoryValues);
            RefreshBarterSubWindow();
            
            // Each disabled text appears on the side whose barter cells RefreshBarterSubWindow has
            // just hidden.
            _shopperInventoryDisabledText.gameObject.SetActive(!ItemBuyingEnabled);
            _shopInventoryDisabledText.gameObject.SetActive(!ItemSellingEnabled);
        }
        
        /// <summary>
        /// Empty override, so a drop onto the window itself does nothing.
        /// </summary>
        public override void OnDrop(PointerEventData eventData)
        {
        }

        public override void CloseRequest()
        {
            // A closed window sends nothing, so repeated close requests do not queue extra
            // declines.
            if (!IsOpen)
                return;
            
            var outPacket = new BarterCloseRequestPacket()
            {
                Status = BarterStatus.Declined
            };
            UnitySingleton<NetworkManager>.Instance.QueueOutgoingPacket(outPacket);
            // Closes locally right away, without waiting for the server's close packet, unlike
            // OnClickConfirm.
            Close();
        }

        public void HandleBarterClosePacket(BarterClosePacket pckt)
        {
            // Re-enables the buttons that OnClickConfirm disabled, whatever the status is.
            _confirmButton.interactable = true;
            _declineButton.interactable = true;
            
            // On either error status the window stays open with its cells untouched; any other
            // status closes it through UIManager.
            if (pckt.Status == BarterCloseStatus.ErrorNotEnoughInventorySpace)
            {
                return;
            }
            else if (pckt.Status == BarterCloseStatus.ErrorNotEnoughCoins)
            {
                return;
            }
            
            UnitySingleton<UIManager>.Instance.CloseWindow(this);
        }

        /// <summary>
        /// Callback function for confirm button
        /// </summary>
        public void OnClickConfirm()
        {
            var packet = new BarterCloseRequestPacket()
            {
                Status = BarterStatus.Accepted,
            };
            
            UnitySingleton<NetworkManager>.Instance.QueueOutgoingPacket(packet);
            // Both buttons stay disabled until HandleBarterClosePacket runs, so no second accept
            // or decline can be sent in the meantime.
            _confirmButton.interactable = false;
            _declineButton.interactable = false;
        }

        /// <summary>
        /// Sends packet to server to move an item
        /// </summary>
        public void RequestMoveItem(BarterInventoryItemArea barterArea, byte slot, uint quantity)
        {
            // The packet carries only the source area, the slot and the quantity; no destination
            // slot is sent. The area goes out as the enum's numeric value cast to byte.
            var packet = new BarterMoveItemRequestPacket()
            {
                BarterArea = (byte) barterArea,
                SrcSlot    = slot, 
                Quantity   = quantity
            };
            UnitySingleton<NetworkManager>.Instance.QueueOutgoingPacket(packet);
        }

        /// <summary>
        /// Moves an item from srcArea, srcSlot to destSlot
        /// The areas are different
        /// </summary>
        public void MoveItem(BarterInventoryItemArea srcArea, byte srcSlot, byte destSlot, uint quantity)
        {
            Debug.Log($"Move x{quantity} item in area {srcArea} from slot {srcSlot} to slot {destSlot}");
            InventoryItemUIComponent srcUiInventoryItem;
            InventoryItemUIComponent destUiInventoryItem;
            // Each area pairs with exactly one opposite list: an inventory area moves into its own
            // side's barter list, and a barter area moves back into its own side's inventory list.
            if (srcArea == BarterInventoryItemArea.ShopperInventory)
            {
                srcUiInventoryItem = _shopperInventoryItemSlots[srcSlot];
                destUiInventoryItem = _shopperBarterItemSlots[destSlot];
            }
            else if (srcArea == BarterInventoryItemArea.ShopperBarter)
            {
                srcUiInventoryItem = _shopperBarterItemSlots[srcSlot];
                destUiInventoryItem = _shopperInventoryItemSlots[destSlot];
            }
            else if (srcArea == BarterInventoryItemArea.Shop)
            {
                srcUiInventoryItem = _shopInventoryItemSlots[srcSlot];
                destUiInventoryItem = _shopBarterItemSlots[destSlot];
            }
            else if (srcArea == BarterInventoryItemArea.ShopBarter)
            {
                srcUiInventoryItem = _shopBarterItemSlots[srcSlot];
                destUiInventoryItem = _shopInventoryItemSlots[destSlot];
            }
            else
            {
                Debug.LogError($"Unknown BarterInventoryItemArea {srcArea}");
                return;
            }
            
            // Set item resource and quantity in new slot
            if (destUiInventoryItem.Item.Quantity == 0) // new slot is set only if it was empty before
            {
                // The source item, with its quantity set to the moved amount, fills the empty
                // destination together with the source cell's barter value.
                InventoryItem i = srcUiInventoryItem.Item;
                i.Quantity = quantity;
                destUiInventoryItem.SetItem(i, srcUiInventoryItem.BarterValue);
            }
            else
            {
                // An occupied destination is topped up, unless the items are going from the shop
                // barter list back into the shop grid, which this branch leaves unchanged.
                // Example: a destination holding 4 that receives 2 shows 6.
                if (srcArea != BarterInventoryItemArea.ShopBarter)
                    destUiInventoryItem.SetQuantity(destUiInventoryItem.Item.Quantity + quantity);
            }
            
            // Remove item resource and quantity in previous slot
            if (srcArea != BarterInventoryItemArea.Shop)
            {
                srcUiInventoryItem.SetQuantity(srcUiInventoryItem.Item.Quantity - quantity);
                // Only ShopperInventory reaches this branch, because Shop is excluded above. An
                // inventory cell that drops to zero is locked rather than cleared, and any
                // remaining quantity unlocks it. Example: a cell holding 5 that moves 2 into an
                // occupied barter slot is left with 3 and unlocked.
                if (srcArea != BarterInventoryItemArea.ShopBarter && srcArea != BarterInventoryItemArea.ShopperBarter)
                {
                    if (srcUiInventoryItem.Item.Quantity == 0)
                    {
                        srcUiInventoryItem.Lock();
                    }
                    else
                    {
                        srcUiInventoryItem.Unlock();
                    }
                }
                else
                {
                    // A barter cell that reaches zero is cleared, so its quantity reads 0 and the
                    // next move into it takes the empty-destination branch.
                    if (srcUiInventoryItem.Item.Quantity == 0)
                    {
                        srcUiInventoryItem.Clear();
                    }
                }
            }
        }
       
        /// <summary>
        /// Updates coin offers from shopper and shop
        /// </summary>
        public void UpdateCoinOffers(uint shopperCoinOffer, uint shopCoinOffer)
        {
            Debug.Log($"[BarterUIComponent.UpdateCoinOffers()] shopperCoinOffer = {shopperCoinOffer}, shopCoinOffer = {shopCoinOffer}");
            
            // Quantities are set even when they are zero, so the cells are reset before they are
            // hidden.
            _shopperCoinOfferItemSlot.SetQuantity(shopperCoinOffer);
            _shopCoinOfferItemSlot.SetQuantity(shopCoinOffer);
            
            // Displays the coin offer windows only if there are any coins on the table
            _shopperCoinOfferItemSlot.gameObject.SetActive(shopperCoinOffer != 0);
            _shopCoinOfferItemSlot.gameObject.SetActive(shopCoinOffer != 0);
        }

        /// <summary>
        /// Adds up the quantities of itemId across one shopper-side list and skips locked inventory
        /// cells. Any other area returns 0. Example: unlocked cells holding 3 and 4 of the item,
        /// plus a locked cell holding 2, give 7.
        /// </summary>
        public long GetTotalCountOfSpecificItem(long itemId, BarterInventoryItemArea barterArea)
        {
            long count = 0;
            if (barterArea == BarterInventoryItemArea.ShopperInventory)
            {
                foreach (var i in _shopperInventoryItemSlots)
                {
                    // Empty cells have no resource and are skipped before the id comparison.
                    if (i.Item.Resource == null)
                        continue;
                    
                    if (i.Item.Resource.Id == itemId && !i.IsLocked)
                    {
                        count += i.Item.Quantity;
                    }
                }
            }
            else if (barterArea == BarterInventoryItemArea.ShopperBarter)
            {
                foreach (var i in _shopperBarterItemSlots)
                {
                    if (i.Item.Resource == null)
                        continue;
                    
                    if (i.Item.Resource.Id == itemId)
                    {
                        count += i.Item.Quantity;
                    }
                }
            }

            return count;
        }
    }
}
