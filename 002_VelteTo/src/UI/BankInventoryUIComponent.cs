/*
 * Shows a bank window as pooled item slot UI components backed by a dictionary keyed by byte slot
 * index. Init records the unlocked slot count, rebuilds items from (slot, resource id, quantity,
 * property-bag JSON) tuples, and locks the player inventory window open beside it in bank mode
 * with a deposit-all callback; Close undoes each of those steps. Server packets reach AddItem and
 * RemoveItem through the Handle methods, which grow or trim the slot list and then refresh the
 * slot and the capacity text. Each active slot at list position i is initialized with index i, so
 * the active list must reach the highest key before RefreshSlot indexes into it.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using VelteTo.Events;
using VelteTo.Managers;
using VelteTo.Network.Packets;
using VelteTo.Resources;
using VelteTo.Utility;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace VelteTo.UI
{
    public class BankInventoryUIComponent : WindowUIComponent
    {
        [Header("Bank Inventory Window")]
        [SerializeField] GameObject _uiInventoryItemPrefab;
        [SerializeField] RectTransform _contentRect;
        [SerializeField] TMPro.TextMeshProUGUI _capacityText;
        [SerializeField] GameObject _bankEmptyIndicatorPanel;
        /// <summary>
        /// Keyed by bank slot index; RestoreItems swaps in a fresh dictionary instead of editing
        /// this one.
        /// </summary>
        public Dictionary<byte, InventoryItem> Items { get; private set; } = new Dictionary<byte, InventoryItem>();

        /// <summary>
        /// Position in this list equals the slot index each entry was initialized with;
        /// _inactiveItemSlots holds hidden slots kept for reuse.
        /// </summary>
        List<InventoryItemUIComponent> _activeItemSlots = new List<InventoryItemUIComponent>();
        List<InventoryItemUIComponent> _inactiveItemSlots = new List<InventoryItemUIComponent>();

        InventoryUIComponent _inventoryUi;
        byte _bankSize = 0; // this is how many bank slots are unlocked

        /// <summary>
        /// Reuses the first pooled slot if one exists, otherwise instantiates the prefab under the
        /// content rect, then gives it the next index; with 3 active slots the new one gets index
        /// 3.
        /// </summary>
        InventoryItemUIComponent CreateItemUISlot()
        {
            InventoryItemUIComponent newItemSlot = null;
            if (_inactiveItemSlots.Count == 0)
            {
                newItemSlot = Instantiate(_uiInventoryItemPrefab, _contentRect, false).GetComponent<InventoryItemUIComponent>();
            }
            else
            {
                newItemSlot = _inactiveItemSlots[0];
                _inactiveItemSlots.RemoveAt(0);
            }

            newItemSlot.InitializeBankItem(this, (byte)_activeItemSlots.Count);
            newItemSlot.gameObject.SetActive(true);
            _activeItemSlots.Add(newItemSlot);
            return newItemSlot;
        }

        /// <summary>
        /// Only the last slot is removed, so the remaining indices stay contiguous from 0; an empty
        /// list is a no-op.
        /// </summary>
        void DeleteItemUISlot()
        {
            if (_activeItemSlots.Count == 0) { return; }

            InventoryItemUIComponent itemUiComponent = _activeItemSlots[_activeItemSlots.Count - 1];
            _activeItemSlots.RemoveAt(_activeItemSlots.Count - 1);
            itemUiComponent.Clear();
            itemUiComponent.gameObject.SetActive(false);
            _inactiveItemSlots.Add(itemUiComponent);
        }
        
        // current bank size is not the actual bank size length, but just the current amount you have unlocked
        public void Init(List<(byte, long, uint, string)> items, byte bankSize)
        {
            // Set before RestoreItems, because RestoreItems ends by writing the capacity text,
            // which shows this value.
            _bankSize = bankSize;
            RestoreItems(items);

            _titleText.text = $"Vault of Galrevia";

            // Open bag window vertically right of the center
            _inventoryUi = UnitySingleton<UIManager>.Instance.InventoryUI;
            // The combo-complete event with a null target is raised only when the inventory window
            // is already open.
            if (_inventoryUi.IsOpen)
            {
                UnitySingleton<EventManager>.Instance.TriggerEvent(new ItemComboInputCompleteEvent
                {
                    TargetSlotUi = null
                });
            }
            // Fixed offset for the inventory window; locking it in Bank mode and registering the
            // deposit-all callback tie its button to OnClickDepositAll.
            Vector2 inventoryPosition = new Vector2(630f, -190);
            _inventoryUi.LockWindowAndOpen(inventoryPosition, InventoryLockType.Bank);
            _inventoryUi.SetOnClickDepositAll(OnClickDepositAll);
        }

        /// <summary>
        /// Reverses Init: clears the callback, unlocks and closes the inventory; it relies on Init
        /// having set _inventoryUi.
        /// </summary>
        public override void Close()
        {
            base.Close();
            _inventoryUi.SetOnClickDepositAll(null);
            _inventoryUi.UnlockWindow();
            UnitySingleton<UIManager>.Instance.CloseWindow(_inventoryUi);
        }

        public override void OnDrop(PointerEventData eventData)
        {
            // NOOP?
        }

        /// <summary>
        /// Does nothing when already closed; otherwise queues the close packet and closes locally
        /// at once, without waiting for a reply.
        /// </summary>
        public override void CloseRequest()
        {
            if (!IsOpen)
            {
                return;
            }

            UnitySingleton<NetworkManager>.Instance.QueueOutgoingPacket(new BankInventoryCloseRequestPacket()
            {
            });
            Close();

        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException on a duplicate slot in the list; a null or
        /// whitespace property-bag JSON is parsed as "{}" and yields a default bag.
        /// </summary>
        public void RestoreItems(List<(byte, long, uint, string)> items)
        {
            Debug.Log($"Restoring {items.Count} bank inventory items");
            var resourceManager = UnitySingleton<ResourceManager>.Instance;
            Items = new Dictionary<byte, InventoryItem>();
            // Stays -1 for an empty list, so no UI slots are created and the capacity shows zero
            // items.
            int maxSlot = -1;
            foreach ((byte slot, long resourceId, uint quantity, string propertyBagJson) in items)
            {
                ItemResource resource = resourceManager.GetItem(resourceId);
                ItemPropertyBag propertyBag = JsonUtility.FromJson<ItemPropertyBag>(
                    string.IsNullOrWhiteSpace(propertyBagJson) ? "{}" : propertyBagJson
                );
                InventoryItem restoredItem = new InventoryItem
                {
                    Resource = resource,
                    Quantity = quantity,
                    PropertyBag = propertyBag
                };
                Items.Add(slot, restoredItem);
                if (slot > maxSlot)
                {
                    maxSlot = slot;
                }
            }

            // Replicate unlocked bank capacity by making empty slots
            if (_activeItemSlots.Count == 0 && maxSlot >= 0)
            {
                for (int i = 0; i < maxSlot + 1; i++)
                {
                    CreateItemUISlot();
                }
            }

            foreach ((byte slot, long resourceId, uint quantity, string propertyBagJson) in items)
            {
                RefreshSlot(slot);
            }
            RefreshCapacityText();
        }

        public void AddItem(byte index, long resourceId, uint quantity, ItemPropertyBag propertyBag)
        {
            // An item with the same resource at this index is stacked and keeps its old property
            // bag; a different resource is replaced by a new item that uses the incoming bag; a
            // missing index is created.
            if (Items.ContainsKey(index))
            {
                InventoryItem item = Items[index];
                if (item.Resource.Id == resourceId)
                {
                    // Increase quantity
                    long finalQuantity = (long)item.Quantity + quantity;
                    if (finalQuantity >= uint.MaxValue)
                    {
                        finalQuantity = uint.MaxValue;
                    }
                    item.Quantity = (uint)finalQuantity;
                    Items[index] = item;
                }
                else
                {
                    // Replace with new item
                    Items.Remove(index);
                    InventoryItem newItem = new InventoryItem
                    {
                        Resource = UnitySingleton<ResourceManager>.Instance.GetItem(resourceId),
                        Quantity = quantity,
                        PropertyBag = propertyBag,
                    };
                    Items.Add(index, newItem);
                }
            }
            else
            {
                // Create
                InventoryItem newItem = new InventoryItem
                {
                    Resource = UnitySingleton<ResourceManager>.Instance.GetItem(resourceId),
                    Quantity = quantity,
                    PropertyBag = propertyBag,
                };
                Items.Add(index, newItem);
            }

            // Grows the slot list until the index exists; index 7 with 3 active slots creates
            // slots 3 through 7.
            while (_activeItemSlots.Count <= index) { CreateItemUISlot(); }

            RefreshSlot(index);
            RefreshCapacityText();
        }

        public void RemoveItem(byte index, uint quantity)
        {
            // The index must already hold an item, or the indexer throws KeyNotFoundException; a
            // stack that reaches exactly zero is deleted.
            InventoryItem item = Items[index];
            item.Quantity -= quantity;
            if (item.Quantity == 0)
            {
                // Delete slot
                Items.Remove(index);
            }
            else
            {
                // Decrease count
                Items[index] = item;
            }

            // RefreshSlot runs before the trim loop so an emptied slot is cleared before it is
            // checked.
            RefreshSlot(index);
            RefreshCapacityText();

            // Trim down the number of active UI slots if we have more open UI slots than we do have items in our items dictionary
            for (int i = _activeItemSlots.Count; i > 0; i--)
            {
                if (_activeItemSlots[i - 1].Item.Resource != null)
                {
                    break;
                }
                DeleteItemUISlot();
            }
        }

        /// <summary>
        /// Adds up the quantities of every stack with this resource id, skipping entries whose
        /// resource is null.
        /// </summary>
        public uint GetTotalCountOfSpecificItem(long itemId)
        {
            uint totalCount = 0;
            foreach (var item in Items.Values)
            {
                if (item.Resource == null) { continue; }
                if (item.Resource.Id == itemId)
                {
                    totalCount += item.Quantity;
                }
            }
            return totalCount;
        }

        public void RefreshCapacityText()
        {
            // Shows the number of occupied stacks over the unlocked size, and shows the empty
            // panel only when there are no items.
            _capacityText.text = $"{Items.Count} / {_bankSize}";
            _bankEmptyIndicatorPanel.gameObject.SetActive(Items.Count == 0);
        }

        public void RefreshSlot(byte slot)
        {
            // The slot must be below the active count, or the list indexer throws.
            InventoryItemUIComponent itemSlotUi = _activeItemSlots[slot];
            if (!Items.ContainsKey(slot))
            {
                itemSlotUi.Clear();
                return;
            }

            InventoryItem item = Items[slot];
            // Bank items don't have explicit barter values
            itemSlotUi.SetItem(item, 0);
        }

        public void LockSlot(byte slot)
        {
            // A locked slot is refused by MoveItem as either source or target.
            _activeItemSlots[slot].Lock();
        }

        public void UnlockSlot(byte slot)
        {
            _activeItemSlots[slot].Unlock();
        }

        /// <summary>
        /// Move item from source to target via UI. Performs swap if the two slots each have an item.
        /// </summary>
        /// <param name="sourceSlot"></param>
        /// <param name="targetSlot"></param>
        public void MoveItem(InventoryItemUIComponent sourceSlot, InventoryItemUIComponent targetSlot)
        {
            // Local UI and dictionary state change before the request is queued, and nothing in
            // this method reverts them.
            if (sourceSlot.Item.Resource == null || sourceSlot.IsLocked)
            {
                Debug.LogWarning("Failed to move item, source slot was null or locked");
                return;
            }

            if (targetSlot.Item.Resource != null)
            {
                if (targetSlot.IsLocked)
                {
                    Debug.LogWarning("Failed to move item, target slot was locked");
                    return;
                }

                // Swap
                uint tempBarterValue = sourceSlot.BarterValue;
                var tempItem = sourceSlot.Item;

                // Barter values are swapped along with the items so each slot keeps a value that
                // matches its item.
                sourceSlot.SetItem(targetSlot.Item, targetSlot.BarterValue);
                targetSlot.SetItem(tempItem, tempBarterValue);

                Items[sourceSlot.Slot] = Items[targetSlot.Slot];
                Items[targetSlot.Slot] = tempItem;
            }
            else
            {
                // Check if the target slot where we're moving stuff to exists or not.  If it's empty for BANK
                // then I expect it doesn't.
                if (Items.ContainsKey(targetSlot.Slot))
                {
                    Items[targetSlot.Slot] = sourceSlot.Item;
                } else
                {
                    Items.Add(targetSlot.Slot, sourceSlot.Item);
                }

                // Remove the old sourceSlot
                Items.Remove(sourceSlot.Slot);                

                // Runs before Clear so sourceSlot.Item still holds the moved item when it is read.
                targetSlot.SetItem(sourceSlot.Item, sourceSlot.BarterValue);
                sourceSlot.Clear();
            }

            // Sent for both the swap and the plain move, identified only by the two slot indices.
            UnitySingleton<NetworkManager>.Instance.QueueOutgoingPacket(new BankInventoryItemMoveRequestPacket()
            {
                SourceItemSlot = sourceSlot.Slot,
                TargetItemSlot = targetSlot.Slot,
            });

            // Tweens
            var punch = Vector3.one * 0.06f;
            // DOTween punch of 0.06 in scale for 0.3 seconds, with vibrato 7 and elasticity 0.7.
            sourceSlot.transform.DOPunchScale(punch, 0.3f, 7, 0.7f);
            targetSlot.transform.DOPunchScale(punch, 0.3f, 7, 0.7f);
        }

        public void HandleBankInventoryDepositPacket(BankInventoryDepositPacket pckt)
        {
            // Looks up each source slot in the player inventory to get the resource id and
            // property bag, so that slot must still be present there when this runs.
            foreach ((byte srcSlot, byte destSlot, uint quantity) in pckt.Deposited)
            {
                InventoryItem item = _inventoryUi.Items[srcSlot];
                AddItem(destSlot, item.Resource.Id, quantity, item.PropertyBag);
            }
        }

        public void HandleBankInventoryWithdrawPacket(BankInventoryWithdrawPacket pckt)
        {
            // Takes the quantity from the given bank slot through RemoveItem, which also trims
            // trailing empty slots.
            RemoveItem(pckt.SrcBankSlot, pckt.Quantity);
        }

        public void OnClickDepositAll()
        {
            // Only queues the request; no bank state changes here.
            UnitySingleton<NetworkManager>.Instance.QueueOutgoingPacket(new BankInventoryDepositAllRequestPacket());
        }
    }
}
