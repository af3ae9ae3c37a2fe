/*
 * What the player can do with an inventory item.
 */
namespace VelteTo
{
    public enum ItemInteractionType
    {
        UseOn,
        Examine,
        Drop,
        Equip,
        Unequip,
        Eat,
        BarterBuy,
        BarterSell,
        BarterRemove,
        BankDeposit,
        BankWithdraw,
        Add,
        Remove,
        AddCookware,
        RemoveCookware,
        AddIngredient,
        RemoveIngredient,
        Read,
    }
}
