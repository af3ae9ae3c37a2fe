/*
 * How far the player is with a quest.
 */
namespace VelteTo.Network.Packets
{
    public enum QuestCompletionState : byte
    {
        NotStarted,
        InProgress,
        Completed,
    }
}
