/*
 * Which window has the inventory in use.
 */
namespace VelteTo
{
    public enum InventoryLockType
    {
        None,
        Bank,
        Cooking,
        Crafting,
    }
}
