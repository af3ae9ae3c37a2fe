/*
 * Event payload with a CookingSlotType, a byte source bag slot and an ItemResource reference.
 */
using VelteTo.Resources;
using UnityEngine;

namespace VelteTo.Events
{
    public class CookingAddItemInputEvent : IGameEvent
    {
        public CookingSlotType CookingSlotType { get; set; }
        public byte SrcBagSlot { get; set; }
        public ItemResource Item { get; set; }
    }
}
