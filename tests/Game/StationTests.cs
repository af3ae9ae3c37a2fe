/*
 * Drives the game through its cooking, smelting, crafting and ritual stations against the
 * in-process server. Each test walks Ada to a station by clicking a world point, waits for that
 * station's window, then clicks or drags bag slots and window cells. It waits for the server's
 * answer through the window's state, the bag's slot names, chat lines, status effects or the
 * sounds played. Tests may change the server's recipes, skills or entities before or during a run
 * so that refusals, burns, level-ups and expiry can be reached. The constructor edits Ada's bag
 * before EnterWorld so that the client's first copy of the bag already holds the added stacks.
 */
using System;
using System.Linq;
using GameServer;
using UnityEngine;
using VelteTo;
using VelteTo.Managers;
using VelteTo.Network.Packets;
using VelteTo.UI;
using Xunit;

namespace Tests.Game
{
    /// <summary>The stations: cooking and smelting, crafting and rituals, answered by the server's recipes, skills and bag.</summary>
    public class StationTests : PlayerTestBase
    {
        /// <summary>Ada carries a second stack of raw fish (slot 6), three copper bars (7) and a copper ore (8) besides her start bag.</summary>
        public StationTests()
        {
            Ada.Inventory[6] = new ItemStack { Item = 3 };
            Ada.Inventory[7] = new ItemStack { Item = 9, Quantity = 3 };
            Ada.Inventory[8] = new ItemStack { Item = 7 };
            EnterWorld();
        }

        /// <summary>
        /// Looks up the recipe cell at index i in the crafting list; Find is expected to throw if
        /// the cell is not shown.
        /// </summary>
        private static RecipeCellUIComponent Recipe(int i) => global::Player.PlayerHost.Find($"CraftingWindow/recipeContentRect/recipeCellPrototype(Clone)[{i}]").GetComponent<RecipeCellUIComponent>();

        private static InventoryItemUIComponent Bag(int i) => global::Player.PlayerHost.Find(Slot(i)).GetComponent<InventoryItemUIComponent>();

        /// <summary>
        /// A played sound shows up as a GameObject named after the event, so its presence means the
        /// sound fired.
        /// </summary>
        private static bool Played(string sound) => GameObject.Find($"AudioEvent ({sound})") != null;

        /// <summary>Walks to the station at the point and waits for its window.</summary>
        private void OpenAt(string point, string title)
        {
            Do($"worldclick {point}");
            // The station's window counts as open once its title text is shown.
            WaitFor(() => Show(title).Contains("titleText"));
        }

        /// <summary>Adds to the cooking window (a click or a drag) and waits for the server's answer, which tells the ingredient slots.</summary>
        private void AddToCooking(string command, int ingredientSlots)
        {
            Do(command);
            // The count is a private field of the cooking window, and it changes only when the
            // server's answer arrives, so waiting on it waits for that round trip.
            WaitFor(() => Get<int>(UIManager.Instance.CookingUI, "_currentIngredientSlots") == ingredientSlots);
        }

        [Fact]
        public void CookingOnTheStoveTakesThePanThenTheFishAndCooksIt()
        {
            OpenAt("118 46", "CookingWindow");
            Assert.Equal(("Cooking (Level 1)", "Cook"), (Text("CookingWindow/titleText"), Text("cookButtonText")));
            // Fish before any pan is refused with the error sound and changes nothing.
            Do($"click {Slot(1)}");
            Assert.True(Played("errorBoop"));
            // The pan in slot 2 opens two ingredient slots.
            AddToCooking($"click {Slot(2)}", 2);
            Do($"click {Slot(1)}");
            // The quantity button enables once the fish is in an ingredient slot.
            WaitFor(() => Show("quantityIncreaseButton").Contains("[button]"));

            Do("click cookButton");
            WaitFor(() => Name(4) == "<b>2</b> Cooked fish" && Show("Chat").Contains("+30 Cooking exp"));
            // A stack of one shows its name without a count, so "Raw fish" means a single fish is
            // still in slot 1.
            Assert.Equal(("Raw fish", ""), (Name(1), Show("CookingWindow/ingredientsContentRect")));

            // Taking the pan away closes its ingredient slots: the fish in them goes back to the bag.
            Do($"click {Slot(1)}");
            // The lock marks the fish as sitting in an ingredient slot; removing the pan must
            // unlock it.
            WaitFor(() => Bag(1).IsLocked);
            Do("click cookwareContentRect/InventoryItem(Clone)[0]");
            WaitFor(() => Get<int>(UIManager.Instance.CookingUI, "_currentIngredientSlots") == 0);
            Assert.False(Bag(1).IsLocked);
            Assert.Contains("cookButton: [button, disabled]", Show("CookingWindow"));
            Do("click CookingWindow/closeButton");
            Assert.Equal("", Show("CookingWindow"));
        }

        [Fact]
        public void SmeltingTakesOneOreAtATimeIntoABarAndRaisesMining()
        {
            // Starting Mining at 80 lets the exp from one smelt reach level 2.
            Ada.Exp[Skill.Mining] = 80;
            OpenAt("92 28", "CookingWindow");
            Assert.Equal("Smelt", Text("cookButtonText"));
            // The ore is the only input here and opens a single ingredient slot.
            AddToCooking($"click {Slot(8)}", 1);
            Do($"click {Slot(1)}", "click cookButton");
            // Fish is not a smelting ingredient, so the click is ignored.
            Assert.DoesNotContain("Raw fish", Show("CookingWindow/ingredientsContentRect"));
            WaitFor(() => Name(7) == "<b>4</b> Copper bars" && Show("Chat").Contains("Your Mining skill has leveled up to 2!"));
            Assert.Equal("Mining (Level 2)", Text("CookingWindow/titleText"));
        }

        [Fact]
        public void AnotherStackOfAnIngredientIsRefusedAndADishAboveTheCooksLevelBurns()
        {
            // Raising the recipe's level to 2 puts it above Ada's Cooking level of 1, so the cook
            // burns.
            Server.CookingRecipes[0] = Server.CookingRecipes[0] with { Level = 2 };
            OpenAt("118 46", "CookingWindow");
            // Fish dropped on the cookware slot is refused; only the pan fits there.
            Do($"drag {Slot(1)} cookwareContentRect/InventoryItem(Clone)[0]");
            Assert.DoesNotContain("Raw fish", Show("cookwareContentRect"));
            AddToCooking($"drag {Slot(2)} cookwareContentRect/InventoryItem(Clone)[0]", 2);
            // The second click offers a second stack of the same ingredient and is refused with
            // the error sound.
            Do($"click {Slot(1)}", $"click {Slot(6)}");
            Assert.True(Played("errorBoop"));
            Do($"drag {Slot(8)} ingredientsContentRect/InventoryItem(Clone)[0]");
            Assert.Single(Show("CookingWindow/ingredientsContentRect").Split('\n'), l => l.Contains("Raw fish"));
            Assert.DoesNotContain("Copper ore", Show("CookingWindow/ingredientsContentRect"));

            Do("click cookButton");
            WaitFor(() => Played("cookingBurnt") && Name(1) == "Raw fish");
            // A burnt dish gives no cooked fish and leaves the second stack in slot 6 as it was.
            Assert.Equal(("Cooked fish", "Raw fish"), (Name(4), Name(6)));
            Assert.DoesNotContain("Cooking exp", Show("Chat"));
        }

        [Fact]
        public void CraftingAtTheAnvilTurnsBarsIntoADaggerAndARecipeAboveTheLevelStaysLocked()
        {
            OpenAt("88 44", "CraftingWindow");
            Assert.Equal(("Gearcrafting (Level 1)", "<b>2</b> Copper bars"), (Text("CraftingWindow/titleText"), Text("recipeMaterialItemCellPrototype(Clone)/nameText")));
            // Recipe 1 needs Gearcrafting 2, so it stays locked at level 1.
            Assert.Equal((true, false), (Recipe(0).IsRecipeUnlocked, Recipe(1).IsRecipeUnlocked));
            Do("click CraftingWindow/recipeContentRect/recipeCellPrototype(Clone)[1]");
            Assert.Contains("craftButton: [button, disabled]", Show("CraftingWindow"));
            Assert.Equal("Requires <color=#e43b44>2 Gearcrafting</color>", Text("itemCraftingSkillRequirementText"));
            // Sending the request directly skips the disabled button, so the server's own refusal
            // is checked.
            NetworkManager.Instance.QueueOutgoingPacket(new CraftingCraftRequestPacket { RecipeId = 2 });
            WaitFor(() => Played("craftFail"));

            Do("click CraftingWindow/recipeContentRect/recipeCellPrototype(Clone)[0]", "click craftButton");
            // The dagger takes two of the three bars, so one "Copper bar" is left in slot 7.
            WaitFor(() => Name(5) == "Copper dagger" && Name(7) == "Copper bar" && Show("Chat").Contains("+40 Gearcrafting exp"));
            // One bar is now short of the two the recipe needs, so the material no longer counts
            // as held.
            Assert.False(global::Player.PlayerHost.Find("recipeMaterialItemCellPrototype(Clone)").GetComponent<RecipeMaterialCellUIComponent>().IsItemInInventory);
            Assert.Contains("craftButton: [button, disabled]", Show("CraftingWindow"));
            Do($"rclick {Slot(5)}");
            Assert.Contains("Created by Ada", Text("Tooltip/text"));
        }

        [Fact]
        public void ARitualOnItselfHealsAndLeavesABlessingInTheHudUntilItWearsOff()
        {
            OpenAt("100 60", "RitualWindow");
            Assert.Equal(("Ritual (Level 1)", "Target: <b>Self</b>"), (Text("RitualWindow/titleText"), Text("castTargetButtonText")));
            Do("click performRitualButton");
            WaitFor(() => Show("StatusHUD").Contains("SpellEffectCell(Clone)/iconImage") && Show("Chat").Contains("+25 Ritual exp"));
            // The ritual takes coins from the bag (25 down to 20) and its heal shows as a 5 above
            // Ada.
            Assert.Equal(("<b>20</b> Coins", "5"), (Name(0), Text("actionCanvas/DamageText(Clone)")));
            Do("click SpellEffectCell(Clone)");
            // The tooltip ends with the time left, which starts at 0: minutes.
            Assert.StartsWith("<b>Blessed</b>\nThe sea watches over you.\n\n<i>0:", Text("Tooltip/text"));

            ServerEntity me = Server.World.Entities.Single(e => e.Name == "Ada");
            // Setting the effect's end time to now expires it on the server; the lock is kept
            // because the server works on this list from its own thread.
            lock (me.SpellEffects) me.SpellEffects[0] = (me.SpellEffects[0].ritual, DateTime.UtcNow);
            WaitFor(() => !Show("StatusHUD").Contains("SpellEffectCell"));
        }

        [Fact]
        public void ARitualOnAnotherTargetHurtsTheEntityClickedNext()
        {
            OpenAt("100 60", "RitualWindow");
            // Recipe 1 with target mode set waits for a world click instead of casting at once.
            Do("click RitualWindow/recipeContentRect/recipeCellPrototype(Clone)[1]", "click targetModeButton", "click performRitualButton");
            Assert.Equal("Target: <b>Other</b>", Text("castTargetButtonText"));
            Do("worldclick 122 52");
            // The Rat's health bar reads 3/5, matching the server's Hp below.
            WaitFor(() => Show("actionCanvas").Contains("/text: \"3/5\""));
            Assert.Equal(3u, Server.World.Entities.Single(e => e.Name == "Rat").Hp);
        }
    }
}
