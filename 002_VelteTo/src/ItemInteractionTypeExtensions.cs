/*
 * Maps each ItemInteractionType value to the label, sort key and two flags that an item
 * interaction menu needs. All four are extension methods with no shared state. Each one compares
 * the value against a fixed set of cases and returns a default for anything not listed, so an enum
 * value left out of a chain silently gets that chain's default.
 */
namespace VelteTo {
    /// <summary>
    /// ItemInteractionTypeExtensions makes the ItemInteractionType functions easier
    /// </summary>
    internal static class ItemInteractionTypeExtensions {
        /// <summary>
        /// Convert the type of interaction this is into a friendly, human readable string
        /// suitable for an interaction menu
        /// </summary>
        /// <param name="interactionType"></param>
        /// <returns></returns>
        public static string ToFriendlyString(this ItemInteractionType interactionType) {
            // Values are tested one at a time; anything not matched falls through to "UNKNOWN",
            // which is then the text shown for it.
            if (interactionType == ItemInteractionType.UseOn) {
                return "Use on";
            } else if (interactionType == ItemInteractionType.Examine) {
                return "Examine";
            } else if(interactionType == ItemInteractionType.Drop) {
                return "Drop";
            } else if(interactionType == ItemInteractionType.Equip) {
                return "Equip";
            } else if(interactionType == ItemInteractionType.Unequip) {
                return "Unequip";
            } else if(interactionType == ItemInteractionType.Eat) {
                return "Eat";
            } else if(interactionType == ItemInteractionType.BarterBuy) {
                return "Buy";
            } else if(interactionType == ItemInteractionType.BarterSell) {
                return "Sell";
            } else if(interactionType == ItemInteractionType.BarterRemove) {
                // BarterRemove and Remove both read "Remove", so the label alone cannot tell the
                // two actions apart.
                return "Remove";
            } else if(interactionType == ItemInteractionType.BankDeposit) {
                return "Deposit";
            } else if(interactionType == ItemInteractionType.BankWithdraw) {
                return "Withdraw";
            } else if(interactionType == ItemInteractionType.Add) {
                return "Add";
            } else if(interactionType == ItemInteractionType.Remove) {
                return "Remove";
            } else if(interactionType == ItemInteractionType.AddCookware) {
                return "Add Cookware";
            } else if(interactionType == ItemInteractionType.RemoveCookware) {
                return "Remove Cookware";
            } else if(interactionType == ItemInteractionType.AddIngredient) {
                return "Add Ingredient";
            } else if(interactionType == ItemInteractionType.RemoveIngredient) {
                return "Remove Ingredient";
            } else if(interactionType == ItemInteractionType.Read) {
                return "Read";
            } else {
                return "UNKNOWN";
            }
        }

        /// <summary>
        /// Convert the type of interaction this is into an integer suitable
        /// for ordering the list, from first to last.
        /// </summary>
        /// <param name="interactionType"></param>
        /// <returns></returns>
        public static int GetOrdering(this ItemInteractionType interactionType) {
            // Only UseOn, Examine and Drop get distinct keys (10, 20, 30); every other value,
            // matched or not, returns 0. Sorted ascending, a list of Drop, Equip, UseOn and
            // Examine becomes Equip (0), UseOn (10), Examine (20), Drop (30). Several zero-keyed
            // actions keep whatever relative order the sort leaves them in.
            if (interactionType == ItemInteractionType.UseOn) {
                return 10;
            } else if (interactionType == ItemInteractionType.Examine) {
                return 20;
            } else if(interactionType == ItemInteractionType.Drop) {
                return 30;
            } else if(interactionType == ItemInteractionType.Equip) {
                return 0;
            } else if(interactionType == ItemInteractionType.Unequip) {
                return 0;
            } else if(interactionType == ItemInteractionType.Eat) {
                return 0;
            } else if(interactionType == ItemInteractionType.BarterBuy) {
                return 0;
            } else if(interactionType == ItemInteractionType.BarterSell) {
                return 0;
            } else if(interactionType == ItemInteractionType.BarterRemove) {
                return 0;
            } else if(interactionType == ItemInteractionType.BankDeposit) {
                return 0;
            } else if(interactionType == ItemInteractionType.BankWithdraw) {
                return 0;
            } else if(interactionType == ItemInteractionType.Add) {
                return 0;
            } else {
                return 0;
            }
        }

        /// <summary>
        /// True only for Drop, BarterSell, BankDeposit, BankWithdraw, BarterRemove, Add and Remove;
        /// BarterBuy, Equip, Eat and every other value return false.
        /// </summary>
        public static bool IsQuantityInputRequired(this ItemInteractionType interactionType) {
            if(interactionType == ItemInteractionType.Drop ||
                interactionType == ItemInteractionType.BarterSell ||
                interactionType == ItemInteractionType.BankDeposit ||
                interactionType == ItemInteractionType.BankWithdraw ||
                interactionType == ItemInteractionType.BarterRemove ||
                interactionType == ItemInteractionType.Add ||
                interactionType == ItemInteractionType.Remove) {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Examine is the only action that returns false; every other value, unmatched ones
        /// included, returns true.
        /// </summary>
        public static bool IsItemUnlockedRequired(this ItemInteractionType interactionType) {
            if(interactionType == ItemInteractionType.Examine) {
                return false;
            }

            return true;
        }

    }
}
