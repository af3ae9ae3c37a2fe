/*
 * Runs the chat, NPC speech bubbles, the bug report window and the escape menu in the Game scene,
 * using keys, clicks and typed text. The constructor enters the world first. Each test then reads
 * the shown UI trees, such as the chat bubble canvas, to see what the player would see.
 */
using System;
using System.IO;
using System.Linq;
using VelteTo.Managers;
using Xunit;

namespace Tests.Game
{
    /// <summary>The chat, NPC speech, the bug report window and the escape menu, in the Game scene.</summary>
    public class ChatAndMenuTests : PlayerTestBase
    {
        public ChatAndMenuTests() => EnterWorld();

        /// <summary>
        /// The first Return opens the chat input, and the second sends the typed line.
        /// </summary>
        private void Say(string text) => Do("key Return", $"type Chat/inputField {text}", "key Return");

        private static string Bubbles => Show("chatBubbleCanvas");

        [Fact]
        public void ASayShowsAsABubbleAndAShoutInTheLogUntilSayIsTypedAgain()
        {
            Do("key Return", "key Return");
            Player.Frames(0.5f);
            // Sending an empty line makes no bubble.
            Assert.Equal("", Bubbles);

            Say("hello there");
            WaitFor(() => Bubbles.Contains("\"hello there\""));
            Say("/shout everyone!");
            // After /shout, plain lines go out as shouts and show in the log with the [Shout] tag.
            Say("still shouting");
            WaitFor(() => Show("Chat").Contains("<smallcaps>[Shout]</smallcaps> <color=#2ce8f5><b>Ada:</b></color> still shouting"));
            Say("/say quiet again");
            WaitFor(() => Bubbles.Contains("\"quiet again\""));

            // In its bubble, a 120-character line is cut to its first 100 characters.
            Say(new string('a', 120));
            WaitFor(() => Bubbles.Contains($"\"{new string('a', 100)}\""));
            Do("click systemTabButton");
            // The system tab leaves shouts out of the log.
            Assert.DoesNotContain("[Shout]", Show("Chat"));
        }

        [Fact]
        public void ATalkedToNpcGreetsThePlayerInABubbleThatGoesAfterItsTime()
        {
            Do("worldclick 98 36 right", "click interaction1");
            WaitFor(() => Bubbles.Contains("\"Good day, Ada!\""));
            // The greeting bubble is gone after 4.2 seconds.
            Player.Frames(4.2f);
            Assert.DoesNotContain("Good day", Bubbles);
        }

        [Fact]
        public void ABugReportIsCountedSentOnlyWithTextAndTheWindowClosesCleared()
        {
            Do("key F5");
            Assert.EndsWith("[button, disabled]", Show("BugReportWindow/submitButton").Trim());
            // A field holding only three spaces still leaves submit disabled.
            Do("type reportInputField   ");
            Assert.EndsWith("[button, disabled]", Show("BugReportWindow/submitButton").Trim());
            Do("type reportInputField The rat is stuck");
            // 16 is the length of The rat is stuck, so the three earlier spaces are not counted.
            Assert.Equal("16 / 500 characters", Text("characterCountText"));

            WaitForOutput("bug report from Ada: The rat is stuck", "click submitButton");
            Assert.Equal("", Show("BugReportWindow"));
            Do("key F5");
            // On reopening, the input is empty, so sending cleared it.
            Assert.Equal("\"\"", Show("reportInputField").Split("[input] ")[1].Trim());
        }

        [Fact]
        public void EscapeClosesOpenWindowsFirstThenOpensTheMenuWhoseButtonsResumeOpenOptionsAndQuit()
        {
            // While the inventory is open, Escape closes it instead of opening the menu.
            Do("key I", "key Escape");
            Assert.Equal(("", ""), (Show("InventoryWindow"), Show("EscapeMenu")));
            Do("key Escape");
            Assert.Contains("Protocol v12", Show("EscapeMenu/versionText"));
            Do("click resumeButton");
            Assert.Equal("", Show("EscapeMenu"));

            Do("key Escape", "click optionsButton");
            Assert.Equal((false, true), (UIManager.Instance.EscapeMenuUI.IsOpen, UIManager.Instance.OptionsUI.IsOpen));
            // The first Escape closes options, and the second reopens the menu so Quit can be
            // clicked.
            Do("key Escape", "key Escape", "click quitButton");
            Assert.True(Player.HasQuit);
        }
    }
}
