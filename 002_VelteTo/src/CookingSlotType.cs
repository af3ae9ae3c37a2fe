/*
 * The two kinds of slot of a cooking station.
 */
namespace VelteTo
{
    public enum CookingSlotType : byte
    {
        Cookware,
        Ingredient,
    }
}
