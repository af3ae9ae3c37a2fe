using VelteTo.UI;

namespace VelteTo.Events
{
    public class ItemComboInputCompleteEvent : IGameEvent
    {
        // The slot that was clicked on, and thus the target
        public InventoryItemUIComponent TargetSlotUi { get; set; }
    }
}
