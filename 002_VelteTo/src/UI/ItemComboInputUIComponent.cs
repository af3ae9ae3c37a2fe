/*
 * Shows a "use X on Y" prompt that follows the use-item-on-item events. A begin event records the
 * source slot and opens the window. Hover events update the target shown. A complete event clears
 * both slots and closes the window.
 */
using DG.Tweening;
using VelteTo.Events;
using VelteTo.Main;
using VelteTo.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace VelteTo.UI
{
    public class ItemComboInputUIComponent : WindowUIComponent
    {
        [Header("Item Combo Window")]
        [SerializeField] private TextMeshProUGUI _text;
        private InventoryItemUIComponent _sourceItemSlot;
        private InventoryItemUIComponent _targetItemSlot;

        private System.Guid _itemComboInputBeginEventListenerGuid;
        private System.Guid _itemComboInputHoverEventListenerGuid;
        private System.Guid _itemComboInputCompleteEventListenerGuid;

        protected override void Awake()
        {
            base.Awake();

            // Listeners are registered once in Awake, so the prompt reacts to events even while
            // the window is closed.
            var evtMgr = Utility.UnitySingleton<EventManager>.Instance;
            _itemComboInputBeginEventListenerGuid = evtMgr.AddEventListener<ItemComboInputBeginEvent>(OnItemComboInputBegin);
            _itemComboInputHoverEventListenerGuid = evtMgr.AddEventListener<ItemComboInputHoverEvent>(OnItemComboInputHover);
            _itemComboInputCompleteEventListenerGuid = evtMgr.AddEventListener<ItemComboInputCompleteEvent>(OnItemComboInputComplete);
        }

        private void OnDestroy()
        {
            // Removal is skipped when the manager no longer exists.
            if (Utility.UnitySingleton<EventManager>.InstanceExists)
            {
                Utility.UnitySingleton<EventManager>.Instance.RemoveEventListener<ItemComboInputBeginEvent>(_itemComboInputBeginEventListenerGuid);
                Utility.UnitySingleton<EventManager>.Instance.RemoveEventListener<ItemComboInputHoverEvent>(_itemComboInputHoverEventListenerGuid);
                Utility.UnitySingleton<EventManager>.Instance.RemoveEventListener<ItemComboInputCompleteEvent>(_itemComboInputCompleteEventListenerGuid);
            }
        }

        public override void Open()
        {
            base.Open();
        }

        public override void Close()
        {
            base.Close();
        }

        public override void OnDrop(PointerEventData eventData)
        {
            // Do nothing
        }

        public override void CloseRequest()
        {
            // Ignores close requests while already closed.
            if (!IsOpen)
                return;
            Close();
        }

        /// <summary>
        /// Resets the target so a previous hover does not carry into a new prompt.
        /// </summary>
        public void OnItemComboInputBegin(ItemComboInputBeginEvent ev)
        {
            _sourceItemSlot = ev.SlotUi;
            _targetItemSlot = null;
            RefreshText();
            Utility.UnitySingleton<UIManager>.Instance.OpenWindow(this);
        }

        public void OnItemComboInputHover(ItemComboInputHoverEvent ev)
        {
            _targetItemSlot = ev.SlotUi;
            RefreshText();
        }
        
        public void OnItemComboInputComplete(ItemComboInputCompleteEvent ev)
        {
            _sourceItemSlot = null;
            _targetItemSlot = null;
            RefreshText();
            Utility.UnitySingleton<UIManager>.Instance.CloseWindow(this);
        }

        /// <summary>
        /// A missing slot gives an empty name. A hovered empty slot also leaves the target name
        /// empty, while the source slot is assumed to hold an item.
        /// </summary>
        public void RefreshText()
        {
            string sourceName = string.Empty;
            string targetName = string.Empty;

            if (_sourceItemSlot != null)
                sourceName = _sourceItemSlot.Item.Resource.Name;
            if (_targetItemSlot != null)
                if (_targetItemSlot.Item.Resource != null)
                    targetName = _targetItemSlot.Item.Resource.Name;

            _text.text = "Use <b>" + sourceName + "</b> on <color=\"yellow\"><b>" + targetName + "</b></color>";
        }
    }
}
