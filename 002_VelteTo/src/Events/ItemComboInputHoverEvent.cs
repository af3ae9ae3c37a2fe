using VelteTo.UI;

namespace VelteTo.Events
{
    public class ItemComboInputHoverEvent : IGameEvent
    {
        // The slot that was hovered over
        public InventoryItemUIComponent SlotUi { get; set; }
    }
}
