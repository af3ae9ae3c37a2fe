/*
 * Plays a whole dialog-and-quest round through the player's UI against a running server. Each test
 * instance enters the world first. The test then clicks options in the dialog window and checks
 * the quest log, the camera offset, the chat and the harbourmaster's quest marker at each step.
 * Option returns a clickable path only after the option is shown and the dialog UI has finished
 * typing. Quest reads quest 1's state fresh on every call, so WaitFor can poll it as the server
 * moves the quest from unstarted to in progress to completed.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using VelteTo.Components;
using VelteTo.Managers;
using VelteTo.Network.Packets;
using Xunit;

namespace Tests.Game
{
    /// <summary>The harbourmaster's dialog, answered node by node by the server, and the quest it starts and completes.</summary>
    public class DialogAndQuestTests : PlayerTestBase
    {
        /// <summary>
        /// xUnit builds a new instance for each fact, so every test starts already in the world.
        /// </summary>
        public DialogAndQuestTests() => EnterWorld();

        /// <summary>The shown dialog option with that text, once the lines before it are typed out.</summary>
        private string Option(string text)
        {
            // Both conditions are needed. The option text can appear in the window while the
            // dialog UI is still busy typing earlier lines, and a click at that point would land
            // on a window that is not ready.
            WaitFor(() => Show("DialogWindow").Contains($"lineText: \"{text}\"") && !Get<VelteTo.UI.DialogUIComponent>(DialogManager.Instance, "_dialogUi").IsBusy);
            // Single throws if the text is missing or matches more than one line, so an ambiguous
            // option fails here. The part of the line before "/lineText" is the option's own path,
            // which click accepts.
            return Show("dialogOptionContentRect").Split('\n').Single(l => l.EndsWith($"lineText: \"{text}\"")).Split("/lineText")[0];
        }

        private static QuestCompletionState Quest => UIManager.Instance.QuestLogUI.GetQuestCompletionState(1);

        [Fact]
        public void TalkingToTheHarbourmasterStartsHerQuestAndACookedFishCompletesIt()
        {
            NetworkEntityComponent harbourmaster = World.Ents.Values.Single(e => e.Info.Name == "Harbourmaster");
            GameObject marker = harbourmaster.GetComponentInChildren<QuestMarkerComponent>().gameObject;
            Assert.Equal(Color.yellow, marker.GetComponent<TextMeshPro>().color);
            Do("worldclick 104 48");
            string goodDay = Option("Good day to you.");
            Do($"click {Option("Can I help?")}", $"click {goodDay}");
            Assert.Equal(("Ada", "Harbourmaster", "Welcome to the harbour."), (Text("playerNameText"), Text("npcNameText"), Text("npcLinePrototype(Clone)[0]/text")));
            Assert.Equal(new Vector3(0f, 8f, -10f), Get<Vector3>(World.LocalPlayerController, "_currentOrbitalFollowOffset"));
            Assert.Equal(0f, UIManager.Instance.ChatUI.contentCanvas.alpha);

            Do($"click {Option("I'll bring you one.")}");
            Assert.Contains("Fish swim in the lake south of here.", Show("DialogWindow"));
            WaitFor(() => !DialogManager.Instance.IsDialogActive() && Quest == QuestCompletionState.InProgress);
            Assert.Equal(new Vector3(0f, 14f, -16f), Get<Vector3>(World.LocalPlayerController, "_currentOrbitalFollowOffset"));
            // The same marker object only changes colour, from yellow before the quest to blue
            // once it is in progress.
            Assert.Equal(Color.blue, marker.GetComponent<TextMeshPro>().color);

            Do("key Q", "wait 0.1", "click QuestLogCell(Clone)");
            WaitFor(() => Show("questLogLineContent").Contains("The harbourmaster asked me to bring her a cooked fish."));
            Assert.Contains("In progress", Text("questText"));

            Do("worldclick 104 48");
            Do($"click {Option("Here, take it.")}");
            // Waiting on the quest state and the bag count of 4 together ensures the assertions
            // below see the server's reply for both.
            WaitFor(() => Quest == QuestCompletionState.Completed && UIManager.Instance.InventoryUI.Items.Count == 4);
            Assert.False(marker.activeSelf);
            Do($"click {Option("Goodbye.")}");
            WaitFor(() => !DialogManager.Instance.IsDialogActive());
            Do("key Q");
            // A completed quest's objective line is wrapped in <s> strike-through tags.
            WaitFor(() => Show("questLogLineContent").Contains("<s>The harbourmaster asked me to bring her a cooked fish.</s>"));
            Assert.Contains("I brought the harbourmaster a cooked fish.", Show("questLogLineContent"));

            // This packet is built in the test and never goes through the server. Pressing Q twice
            // closes and reopens the log so that it redraws with the added quest.
            UIManager.Instance.QuestLogUI.HandleQuestLogPacket(new QuestLogPacket { Quests = new List<(long, string, QuestCompletionState)> { (2, "Salt and Rope", QuestCompletionState.InProgress) } });
            Do("key Q", "key Q");
            Assert.Contains("Salt and Rope", Show("QuestLogWindow"));

            // Creating the marker again must not stack a second one; Assert.Single allows only one
            // child whose name starts with QuestMarker.
            harbourmaster.Info.CreateQuestMarker();
            Player.Frames(0.1f);
            Assert.Single(harbourmaster.transform.Cast<Transform>(), t => t.name.StartsWith("QuestMarker"));
        }
    }
}
