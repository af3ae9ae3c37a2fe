/*
 * Event payload pairing a CookingSlotType with a byte cooking slot index.
 */
using UnityEngine;

namespace VelteTo.Events
{
    public class CookingRemoveItemInputEvent : IGameEvent
    {
        public CookingSlotType CookingSlotType { get; set; }
        public byte SrcCookingSlot { get; set; }
    }
}
