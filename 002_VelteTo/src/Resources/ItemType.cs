/*
 * What an item is; an item can be several of these.
 */
using System;

namespace VelteTo.Resources
{
    [Flags]
    public enum ItemType : byte
    {
        Armor = 1,
        Weapon = 2,
        Currency = 4,
        Ingredient = 8,
        Tool = 16,
        Consumable = 32,
        Placeholder = 64,
    }
}
