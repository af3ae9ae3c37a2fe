/*
 * Keeps the local player's sixteen-slot inventory in the Items dictionary, keyed by slot index,
 * and mirrors it onto a fixed row of slot components. Server data arrives through RestoreItems,
 * AddItem, RemoveItem and the property-bag delta handler. Each of these except the delta handler
 * ends in Refresh, which redraws every slot and raises an inventory-refreshed event. Player
 * actions either only send a request (use, drop) or, for moves, change Items and the slots locally
 * first and then queue a move packet. The window can also be pinned at a given position with
 * dragging and closing disabled, then restored with UnlockWindow.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using VelteTo.Events;
using VelteTo.Main;
using VelteTo.Managers;
using VelteTo.Network.Packets;
using VelteTo.Resources;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace VelteTo.UI
{
    /// <summary>
    /// Init must run before Refresh, LockSlot or UnlockSlot, because those index into the slot list
    /// that Construct fills.
    /// </summary>
    public class InventoryUIComponent : WindowUIComponent
    {
        public delegate void OnClickDepositAllCallback();

        [Header("Inventory Window")]
        [SerializeField] private GameObject _uiInventoryItemPrefab;
        [SerializeField] private RectTransform _contentRect;
        [SerializeField] private GameObject _depositAllButton;
        private OnClickDepositAllCallback _onClickDepositAll;
        /// <summary>
        /// Time.time of the last pickup sound, used to throttle AddItem's audio.
        /// </summary>
        private float _lastPickupAudioTime = 0f;

        public InventoryLockType WindowLockType { get; private set; }

        /// <summary>
        /// Keys are slot indices and must stay below MaxInventoryItems, since Refresh uses them to
        /// index the slot list.
        /// </summary>
        public Dictionary<byte, InventoryItem> Items { get; private set; } = new Dictionary<byte, InventoryItem>();
        private List<InventoryItemUIComponent> _itemSlots = new List<InventoryItemUIComponent>();

        public const byte MaxInventoryItems = 16;

        private Vector2 _beforeLockWindowPosition;

        /// <summary>
        /// Removes whatever sits under the content rect, then creates exactly MaxInventoryItems
        /// slots, each told its own index so list position and slot number match.
        /// </summary>
        private void Construct()
        {
            // First, destroy all prefabs under the content rect
            foreach (Transform t in _contentRect)
                Destroy(t.gameObject);

            _itemSlots = new List<InventoryItemUIComponent>();

            for (byte i = 0; i < MaxInventoryItems; i++)
            {
                var invItemGo = Instantiate(_uiInventoryItemPrefab, Vector3.zero, Quaternion.identity);
                invItemGo.transform.SetParent(_contentRect, false);
                var invItemUi = invItemGo.GetComponent<InventoryItemUIComponent>();
                invItemUi.Initialize(this, i);
                _itemSlots.Add(invItemUi);
            }
        }

        /// <summary>
        /// Refreshes before the base Open so the slots already match Items when the window appears.
        /// </summary>
        public override void Open()
        {
            // Close barter window if open
            var uiManager = Utility.UnitySingleton<UIManager>.Instance;
            if (uiManager.BarterUI.IsOpen)
                uiManager.CloseWindow(uiManager.BarterUI);

            _titleText.text = "Inventory";
            Refresh();

            base.Open();
        }

        public override void OnDrop(PointerEventData eventData)
        {
            // Do nothing
        }

        /// <summary>
        /// Raising the completion event with no target ends any pending use-item-on-item prompt, so
        /// it does not outlive the inventory window.
        /// </summary>
        public override void CloseRequest()
        {
            // Complete any existing item combo input
            var ev = new ItemComboInputCompleteEvent() { TargetSlotUi = null };
            Utility.UnitySingleton<EventManager>.Instance.TriggerEvent(ev);

            base.Close();
        }

        public void Init()
        {
            Construct();
        }

        /// <summary>
        /// Replaces Items wholesale rather than merging, so slots absent from the list become
        /// empty. A repeated index makes Dictionary.Add throw. A blank property bag is parsed as
        /// "{}", giving a default bag.
        /// </summary>
        public void RestoreItems(List<(byte Index, long ResourceId, uint Quantity, string PropertyBagJson)> items)
        {
            Debug.Log($"Restoring {items.Count} inventory items");
            var resourceManager = Utility.UnitySingleton<ResourceManager>.Instance;
            Items = new Dictionary<byte, InventoryItem>();
            foreach (var serverItem in items)
            {
                var json = string.IsNullOrWhiteSpace(serverItem.PropertyBagJson) ? "{}" : serverItem.PropertyBagJson;
                var properties = JsonUtility.FromJson<ItemPropertyBag>(json);
                var resource = resourceManager.GetItem(serverItem.ResourceId);
                var invItem = new InventoryItem() { Resource = resource, Quantity = serverItem.Quantity, PropertyBag = properties };
                Items.Add(serverItem.Index, invItem);
            }
            Refresh();
        }

        /// <summary>
        /// If the slot already holds the same resource, the quantity is added onto it. A different
        /// resource replaces the slot's contents, and an empty slot gets a new entry.
        /// </summary>
        public void AddItem(byte index, long resourceId, uint quantity, string itemPropertyBagJson)
        {
            var resourceManager = Utility.UnitySingleton<ResourceManager>.Instance;
            var json = string.IsNullOrWhiteSpace(itemPropertyBagJson) ? "{}" : itemPropertyBagJson;
            var properties = JsonUtility.FromJson<ItemPropertyBag>(json);
            var resource = resourceManager.GetItem(resourceId);
            if (Items.ContainsKey(index))
            {
                var invItem = Items[index];
                if (invItem.Resource.Id == resourceId)
                {
                    var newQuantity = (long)invItem.Quantity + quantity;
                    if (newQuantity >= uint.MaxValue)
                        newQuantity = uint.MaxValue;
                    invItem.Quantity = (uint)newQuantity;
                    Items[index] = invItem;
                }
                else
                {
                    Items.Remove(index);
                    Items.Add(index, new InventoryItem() { Resource = resource, Quantity = quantity, PropertyBag = properties });
                }
            }
            else
            {
                Items.Add(index, new InventoryItem() { Resource = resource, Quantity = quantity, PropertyBag = properties });
            }
            Refresh();

            // Play item pickup sound
            if (Time.time - _lastPickupAudioTime >= 0.25f)
            {
                // Pickups closer together than 0.25 s play only one sound: pickups at 10.0, 10.1
                // and 10.3 s play at 10.0 and 10.3. Currency items use the coin sound.
                if (resource.ItemType.HasFlag(ItemType.Currency))
                    resourceManager.ItemPickupCoinsAudioEvent?.Play();
                else
                    resourceManager.ItemPickupAudioEvent?.Play();
                _lastPickupAudioTime = Time.time;
            }
        }

        /// <summary>
        /// The index must already be in Items, or the lookup throws. Reaching zero removes the
        /// entry so the slot draws empty.
        /// </summary>
        public void RemoveItem(byte index, uint quantity)
        {
            var invItem = Items[index];
            invItem.Quantity -= quantity;
            if (invItem.Quantity == 0)
                Items.Remove(index);
            else
                Items[index] = invItem;
            Refresh();
        }

        /// <summary>
        /// Sums across all slots holding that resource. A long holds sixteen full uint stacks
        /// without overflow.
        /// </summary>
        public long GetTotalCountOfSpecificItem(long itemId)
        {
            long total = 0;
            foreach (var invItem in Items.Values)
                if (invItem.Resource.Id == itemId)
                    total += invItem.Quantity;
            return total;
        }

        /// <summary>
        /// Every slot is cleared first so that slots whose entries were removed do not keep stale
        /// items. Items are then drawn with a barter value of 0.
        /// </summary>
        public void Refresh()
        {
            for (byte i = 0; i < MaxInventoryItems; i++)
            {
                _itemSlots[i].Clear();
            }

            var resourceManager = Utility.UnitySingleton<ResourceManager>.Instance;
            foreach (var (index, item) in Items)
            {
                _itemSlots[index].SetItem(item, 0);
            }

            var ev = new OnLocalPlayerInventoryRefreshedEvent();
            Utility.UnitySingleton<EventManager>.Instance.TriggerEvent(ev);
        }

        public void LockSlot(byte slot)
        {
            _itemSlots[slot].Lock();
        }

        public void UnlockSlot(byte slot)
        {
            _itemSlots[slot].Unlock();
        }

        /// <summary>
        /// Only sends the request and leaves Items untouched here.
        /// </summary>
        public void OnClickDrop(byte index, uint quantity)
        {
            var networkManager = Utility.UnitySingleton<NetworkManager>.Instance;
            networkManager.InventoryDrop(index, quantity);
        }

        public void OnClickUse(byte index)
        {
            var networkManager = Utility.UnitySingleton<NetworkManager>.Instance;
            networkManager.InventoryUse(index);
        }

        public void OnClickDepositAll()
        {
            _onClickDepositAll?.Invoke();
        }

        /// <summary>
        /// Passing null hides the deposit-all button, so the button is shown only while a callback
        /// is set.
        /// </summary>
        public void SetOnClickDepositAll(OnClickDepositAllCallback onClickDepositAll)
        {
            _onClickDepositAll = onClickDepositAll;
            _depositAllButton.SetActive(onClickDepositAll != null);
        }

        // Used mainly for the Barter UI. This prevents anything else from
        // modifying the position or closing the window
        public void LockWindowAndOpen(Vector2 anchoredPosition, InventoryLockType lockType)
        {
            _beforeLockWindowPosition = RectTransform.anchoredPosition;
            RectTransform.anchoredPosition = anchoredPosition;
            WindowLockType = lockType;
            _closeButton.gameObject.SetActive(false);
            _isDraggingEnabled = false;
            Utility.UnitySingleton<UIManager>.Instance.OpenWindow(this);
        }

        /// <summary>
        /// Restores the position saved by LockWindowAndOpen. Called without a prior lock, it moves
        /// the window to whatever that field last held.
        /// </summary>
        public void UnlockWindow()
        {
            _isDraggingEnabled = true;
            _closeButton.gameObject.SetActive(true);
            WindowLockType = InventoryLockType.None;
            RectTransform.anchoredPosition = _beforeLockWindowPosition;
        }

        /// <summary>
        /// An empty or locked source aborts. An occupied target is swapped with the source, moving
        /// both the items and the barter values. An empty target receives the source item before
        /// the source is cleared, because the item is read from the source slot. Items changes
        /// locally before the server hears of the move.
        /// </summary>
        public void MoveItem(InventoryItemUIComponent sourceSlot, InventoryItemUIComponent targetSlot)
        {
            if (sourceSlot.Item.Resource == null || sourceSlot.IsLocked)
            {
                Debug.LogWarning($"Failed to move item, source slot was null or locked");
                return;
            }
            
            if (targetSlot.Item.Resource != null)
            {
                if (targetSlot.IsLocked)
                {
                    Debug.LogWarning($"Failed to move item, target slot was locked");
                    return;
                }

                var tmp = sourceSlot.Item;
                uint tmpBarterValue = sourceSlot.BarterValue;
                sourceSlot.SetItem(targetSlot.Item, targetSlot.BarterValue);
                targetSlot.SetItem(tmp, tmpBarterValue);
                // Reading Items at the target slot assumes an occupied target slot also has a
                // dictionary entry.
                Items[sourceSlot.Slot] = Items[targetSlot.Slot];
                Items[targetSlot.Slot] = tmp;
            }
            else
            {
                if (Items.ContainsKey(targetSlot.Slot))
                {
                    Items[targetSlot.Slot] = sourceSlot.Item;
                }
                else
                {
                    Items.Add(targetSlot.Slot, sourceSlot.Item);
                }
                Items.Remove(sourceSlot.Slot);
                targetSlot.SetItem(sourceSlot.Item, sourceSlot.BarterValue);
                sourceSlot.Clear();
            }

            // Tell the server to move the items around
            var networkManager = Utility.UnitySingleton<NetworkManager>.Instance;
            var packet = new InventoryItemMoveRequestPacket()
            {
                SourceItemSlot = sourceSlot.Slot,
                TargetItemSlot = targetSlot.Slot
            };
            // The packet is sent on every move that passes the checks, swap or plain move alike.
            networkManager.QueueOutgoingPacket(packet);

            // Do a punch scale animation on the slots
            var punchScale = Vector3.one * 0.06f;
            sourceSlot.transform.DOPunchScale(punchScale, 0.3f, 7, 0.7f);
            targetSlot.transform.DOPunchScale(punchScale, 0.3f, 7, 0.7f);
        }

        /// <summary>
        /// Only durability (from U16Value) and enchantment_id (from I64Value) are applied. Other
        /// names are logged and ignored, and InventorySlot must have a value.
        /// </summary>
        public void HandleItemPropertyBagDeltaPacket(ItemPropertyBagDeltaPacket packet)
        {
            if (!Items.ContainsKey(packet.InventorySlot.Value))
            {
                Debug.LogWarning($"Failed to set inventory item durability, there was no item in inventory slot {packet.InventorySlot.Value}");
                return;
            }

            var item = Items[packet.InventorySlot.Value];
            if (packet.ValueName == "durability")
            {
                item.PropertyBag.durability = packet.U16Value.Value;
            }
            else if (packet.ValueName == "enchantment_id")
            {
                item.PropertyBag.enchantment_id = packet.I64Value.Value;
            }
            else
            {
                Debug.LogWarning($"Unhandled ItemPropertyBagDelta: {packet.ValueName}");
                return;
            }
            Items[packet.InventorySlot.Value] = item;
        }
    }
}
