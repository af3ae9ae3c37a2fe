/*
 * Turns an ItemSlot value into its UI label, spelling MainHand and OffHand as "Main Hand" and "Off
 * Hand", keeping Head, Torso and Legs as they are, and returning "Unknown" for any other slot.
 */
using UnityEngine;

namespace VelteTo
{
    public static class ItemSlotExtension
    {
        public static string ToUIString(this ItemSlot value) {
            if (value == ItemSlot.MainHand) {
                return "Main Hand";
            } else if (value == ItemSlot.OffHand) {
                return "Off Hand";
            } else if (value == ItemSlot.Head) {
                return "Head";
            } else if (value == ItemSlot.Torso) {
                return "Torso";
            } else if (value == ItemSlot.Legs) {
                return "Legs";
            } else {
                return "Unknown";
            }
        }
    }
}
