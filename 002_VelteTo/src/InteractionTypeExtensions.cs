/*
 * Maps each world interaction type to the label shown for it; several labels end in a preposition,
 * such as Cook on or Smelt at.
 */

namespace VelteTo
{
    static class InteractionTypeExtensions
    {
        public static string ToFriendlyString(this InteractionType interactionType)
        {
            switch (interactionType)
            {
                case InteractionType.Attack: return "Attack";
                case InteractionType.CookOn: return "Cook on";
                case InteractionType.Examine: return "Examine";
                case InteractionType.TalkTo: return "Talk to";
                case InteractionType.WalkTo: return "Walk to";
                case InteractionType.PickUp: return "Pick up";
                case InteractionType.Barter: return "Barter";
                case InteractionType.Forage: return "Forage";
                // Fish is labelled Cast at, not with its own name.
                case InteractionType.Fish: return "Cast at";
                case InteractionType.AccessVault: return "Access Vault";
                case InteractionType.Craft: return "Craft at";
                case InteractionType.PerformRitual: return "Perform Ritual at";
                case InteractionType.Mine: return "Mine";
                case InteractionType.SmeltAt: return "Smelt at";
                case InteractionType.Open: return "Open";
                // Any type without a case here, including values added to the enum later, is shown
                // as UNKNOWN and does not throw.
                default: return "UNKNOWN";
            }
        }
    }
}
