using VelteTo.UI;

namespace VelteTo.Events
{
    public class ItemComboInputBeginEvent : IGameEvent
    {
        // The slot that was clicked on
        public InventoryItemUIComponent SlotUi { get; set; }
    }
}
