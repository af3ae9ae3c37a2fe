/*
 * Drives the character creator of an account with no character through UI commands, checking point
 * spending, body options, naming and creation on the server. The constructor logs in and waits
 * until the Novice class shows, so every test starts with no points spent. Tests spend points, set
 * a name, press create, and then watch for a scene change or an error text.
 */
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Game
{
    public class CharacterCreatorTests : PlayerTestBase
    {
        public CharacterCreatorTests()
        {
            Connect();
            LogIn("new@example.com", "seashell");
            WaitFor(() => Show("CharacterCreator").Contains("classText: \"Novice\""));
        }

        private void Click(string path, int times)
        {
            // Each click is a separate command, so on a capped button the extra clicks change
            // nothing.
            for (int i = 0; i < times; i++) Do("click " + path);
        }

        /// <summary>
        /// Spends 5 + 3 = 8 class points and 10 + 10 = 20 stat points, which the second test shows
        /// are the whole budgets.
        /// </summary>
        private void SpendAllPoints()
        {
            Click("warrior/increaseButton", 5);
            Click("explorer/increaseButton", 3);
            Click("stamina/increaseButton", 10);
            Click("strength/increaseButton", 10);
        }

        /// <summary>
        /// The first click opens the name field, and the second applies the typed name to nameText.
        /// </summary>
        private void Name(string name) => Do("click editNameButton", $"type nameInputField {name}", "click editNameButton");

        [Fact]
        public void ANewCharacterIsMadeFromThePointsSpentAndItsName()
        {
            Do("click bodyTabButton");
            string hair = Text("bodyPanel/hair/valueText");
            Do("click bodyPanel/hair/increaseButton");
            // Hair values wrap over four choices, so 3 becomes (3 + 1) % 4 = 0.
            Assert.Equal((int.Parse(hair) + 1) % 4, int.Parse(Text("bodyPanel/hair/valueText")));
            Do("click infoTabButton");

            SpendAllPoints();
            WaitFor(() => Text("classText") == "Warrior" && Text("statsDescriptionText").StartsWith("Health 30"));
            Assert.Equal("<b>0</b> class points remaining", Text("classPointsRemainingText"));
            // With every point spent but no name yet, create stays disabled.
            Assert.EndsWith("[button, disabled]", Show("createButton").Trim());

            Name("Marina");
            Assert.Equal("Marina", Text("nameText"));
            Do("click createButton");
            WaitFor(() => SceneManager.GetActiveScene().name == "Game");
            Assert.Equal("Marina", Server.Accounts.Find("new@example.com").Character.Name);
        }

        [Fact]
        public void PointsStayWithinWhatIsLeftAndEachValuesLimit()
        {
            Click("artisan/increaseButton", 7);
            // Seven clicks stop at the cap of 5, which leaves 8 - 5 = 3 class points.
            Assert.Equal(("5", "<b>3</b> class points remaining"), (Text("artisan/valueText"), Text("classPointsRemainingText")));
            Click("explorer/increaseButton", 3);
            Assert.EndsWith("[button, disabled]", Show("warrior/increaseButton").Trim());
            Do("click explorer/decreaseButton");
            Click("ascetic/decreaseButton", 2);
            // Explorer drops from 3 to 2 while ascetic stays at 0, so one point comes back.
            Assert.Equal(("2", "0", "<b>1</b> class points remaining"), (Text("explorer/valueText"), Text("ascetic/valueText"), Text("classPointsRemainingText")));
            Click("speed/increaseButton", 12);
            // Twelve clicks stop at 10, which leaves 10 of the 20 stat points.
            Assert.Equal(("10", "<b>10</b> stat points remaining"), (Text("speed/valueText"), Text("statPointsRemainingText")));
        }

        [Fact]
        public void ATakenOrInvalidNameIsRefusedWithItsMessage()
        {
            SpendAllPoints();
            Name("ada");
            Do("click createButton");
            WaitFor(() => Show("errorText").Contains("That name is already taken."));
            Name("R2D2");
            Do("click createButton");
            WaitFor(() => Show("errorText").Contains("That name contains invalid characters."));
            // A refused name leaves the player in the creator.
            Assert.Equal("CharacterCreator", SceneManager.GetActiveScene().name);
        }
    }
}
