/*
 * The areas of the barter window an item can be in.
 */
namespace VelteTo
{
    public enum BarterInventoryItemArea : byte
    {
        ShopperInventory,
        Shop,
        ShopperBarter,
        ShopBarter,
    }
}
