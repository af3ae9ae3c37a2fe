// Stand-in of the game's server: dialogs. Talking to an NPC that has a dialog walks the player to it
// and opens the dialog at the NPC's first node (the harbourmaster's follows her quest); each option
// the player picks leads to another node, or ends the dialog, and may start or complete a quest.
using System;
using System.Collections.Generic;
using VelteTo.Network.Packets;

namespace GameServer
{
    public partial class Session
    {
        /// <summary>What the NPC says, and the player's answers, each doing what it does and naming the next node (null ends the dialog).</summary>
        private sealed record DialogNode(string[] Lines, params (string text, Func<Session, string> next)[] Options);

        private static Func<Session, string> To(string node) => _ => node;

        private static readonly Dictionary<string, DialogNode> Dialogs = new Dictionary<string, DialogNode>
        {
            ["harbourmaster"] = new DialogNode(new[] { "Welcome to the harbour.", "The boats are in, but our cook has taken ill, and the crews go hungry." },
                ("Can I help?", To("harbourmaster-ask")), ("Good day to you.", To(null))),
            ["harbourmaster-ask"] = new DialogNode(new[] { "Bring me a cooked fish, and the first crew eats tonight.", "Fish swim in the lake south of here." },
                ("I'll bring you one.", s => s.SetQuest(HelpingHand, QuestCompletionState.InProgress, null)), ("Not now.", To(null))),
            ["harbourmaster-waiting"] = new DialogNode(new[] { "Still no cooked fish? The crews are waiting." }, ("I'm on my way.", To(null))),
            ["harbourmaster-fish"] = new DialogNode(new[] { "Is that a cooked fish I smell?" }, ("Here, take it.", s => s.HandInFish()), ("Not yet.", To(null))),
            ["harbourmaster-thanks"] = new DialogNode(new[] { "Thank you! The crew will eat tonight." }, ("Goodbye.", To(null))),
            ["harbourmaster-done"] = new DialogNode(new[] { "Thanks to you, the crews ate well. The harbour is in your debt." }, ("Goodbye.", To(null))),
            ["merchant"] = new DialogNode(new[] { "Fish, pans and blades, all fresh from the boats." }, ("What's new?", To("merchant-news")), ("Goodbye.", To(null))),
            ["merchant-news"] = new DialogNode(new[] { "They say there's copper in the rock west of here.", "And the berries on the bush by the path are ripe." }, ("Thanks.", To(null))),
        };

        private (ServerEntity npc, DialogNode node)? _dialog;

        /// <summary>The node a talk with the NPC starts at, or null when it has nothing to say.</summary>
        private string FirstNode(ServerEntity npc) => npc.Name switch
        {
            "Harbourmaster" => QuestState(HelpingHand) switch
            {
                QuestCompletionState.NotStarted => "harbourmaster",
                QuestCompletionState.InProgress => CountInBag(CookedFish) > 0 ? "harbourmaster-fish" : "harbourmaster-waiting",
                _ => "harbourmaster-done",
            },
            "Merchant" => "merchant",
            _ => null,
        };

        private void Talk(ServerEntity npc) => ShowDialog(npc, FirstNode(npc));

        /// <summary>Opens or goes on with the dialog at the node; no node ends it.</summary>
        private void ShowDialog(ServerEntity npc, string node)
        {
            if (node == null)
            {
                EndDialog();
                return;
            }

            DialogNode dialog = Dialogs[node];
            _dialog = (npc, dialog);
            Send(58, w =>
            {
                w.WriteUInt64(npc.NetId);
                w.WriteUInt64((ulong)dialog.Lines.Length);
                foreach (string line in dialog.Lines) w.WriteString(line);
                w.WriteUInt64((ulong)dialog.Options.Length);
                foreach ((string text, _) in dialog.Options) w.WriteString(text);
            });
        }

        private void HandleDialogOption(byte option)
        {
            if (_dialog is not (ServerEntity npc, DialogNode node) || option >= node.Options.Length) return;
            ShowDialog(npc, node.Options[option].next(this));
        }

        private void EndDialog()
        {
            if (_dialog == null) return;
            _dialog = null;
            Send(60, w => { });
        }
    }
}
