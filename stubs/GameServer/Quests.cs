// Stand-in of the game's server: quests. Each character's quests are in its quest log (QuestLog),
// not started until a dialog starts them; asked for one (QuestRequest), the server answers with its
// description and the journal lines written so far (Quest). The harbourmaster's quest, "A Helping
// Hand", asks for a cooked fish, handed in through her dialog.
using System.Collections.Generic;
using System.Linq;
using VelteTo.Network.Packets;

namespace GameServer
{
    public partial class Session
    {
        private const long HelpingHand = 1, CookedFish = 4;

        /// <summary>A quest: its name, its description, and a journal line for each state after NotStarted.</summary>
        private sealed record Quest(string Name, string Description, params string[] Journal);

        private static readonly Dictionary<long, Quest> QuestBook = new Dictionary<long, Quest>
        {
            [HelpingHand] = new Quest("A Helping Hand", "The harbour's cook has taken ill, and the crews of the boats go hungry. The harbourmaster needs food for them.",
                "The harbourmaster asked me to bring her a cooked fish.", "I brought the harbourmaster a cooked fish. The crews will eat tonight."),
        };

        private QuestCompletionState QuestState(long quest) => Account.Character.Quests.GetValueOrDefault(quest);

        /// <summary>The quests' names and states: all of them on entering the world, the changed one later.</summary>
        private void SendQuestLog(IEnumerable<long> quests) => Send(93, w =>
        {
            long[] ids = quests.ToArray();
            w.WriteUInt64((ulong)ids.Length);
            foreach (long id in ids)
            {
                w.WriteInt64(id);
                w.WriteString(QuestBook[id].Name);
                w.WriteUInt8((byte)QuestState(id));
            }
        });

        /// <summary>Sets the quest's state and tells the client; returns the given dialog node, for a dialog option.</summary>
        private string SetQuest(long quest, QuestCompletionState state, string next)
        {
            Account.Character.Quests[quest] = state;
            SendQuestLog(new[] { quest });
            return next;
        }

        private void SendQuest(long quest)
        {
            if (!QuestBook.TryGetValue(quest, out Quest q)) return;
            string[] journal = q.Journal.Take((int)QuestState(quest)).ToArray();
            Send(95, w =>
            {
                w.WriteString(q.Description);
                w.WriteUInt64((ulong)journal.Length);
                foreach (string line in journal) w.WriteString(line);
            });
        }

        /// <summary>Hands a cooked fish to the harbourmaster, which completes her quest; without one she waits.</summary>
        private string HandInFish()
        {
            if (CountInBag(CookedFish) == 0) return "harbourmaster-waiting";
            TakeMaterials(new[] { (CookedFish, 1u) });
            return SetQuest(HelpingHand, QuestCompletionState.Completed, "harbourmaster-thanks");
        }
    }
}
