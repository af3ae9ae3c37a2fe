/*
 * Checks bag and character-sheet actions from end to end. Each test enters the world and opens the
 * bag, then clicks, uses right-click menus or drags. It waits until the client UI and, where it
 * matters, the server's stored character (its Inventory and Equipped) agree. The durability test
 * instead feeds hand-built packets straight to WorldManager, so no server is involved in it.
 */
using System.Linq;
using GameServer;
using VelteTo.Managers;
using VelteTo.Network.Packets;
using Xunit;
using static Tests.Game.WorldTests;

namespace Tests.Game
{
    /// <summary>The bag and the character sheet: picking up, the item actions and unequipping, answered by the server's bag.</summary>
    public class InventoryTests : PlayerTestBase
    {
        public InventoryTests()
        {
            EnterWorld();
            Do("key I");
        }

        [Fact]
        public void PickingUpWalksThereStacksTheItemAndItLeavesTheWorld()
        {
            // The pick-up counts as done only once the slot shows the stacked total and the coins
            // entity has left the client. The server's entity list is checked after that.
            Do("worldclick 112 46");
            WaitFor(() => Name(0) == "<b>37</b> Coins" && !WorldManager.Instance.Ents.Values.Any(e => e.Info.Name == "Coins"));
            Assert.DoesNotContain(Server.World.Entities, e => e.Name == "Coins");
            Do($"rclick {Slot(0)}");
            Assert.Equal("<b><b>37</b> Coins</b>\nCurrency\nValue: 1 coins", Text("Tooltip/text"));
        }

        [Fact]
        public void AFullBagRefusesAPickUpAndNothingMoves()
        {
            // The server's record is filled after the client has entered the world, so the
            // client's bag still shows its first 25 coins. That is what lets the test check that
            // nothing moved.
            for (byte i = 0; i < Session.BagSlots; i++) Ada.Inventory[i] = new ItemStack { Item = 2 };
            Do("worldclick 112 46");
            WaitFor(() => Show("Chat").Contains("Your inventory is full."));
            Assert.Contains(Server.World.Entities, e => e.Name == "Coins");
            Assert.Equal("<b>25</b> Coins", Name(0));
        }

        [Fact]
        public void ItemActionsAreAnsweredFromTheServersBag()
        {
            // On the rod, interaction2 answers with its description in the chat.
            Do($"rclick {Slot(3)}", "click interaction2");
            WaitFor(() => Show("Chat").Contains("A rod with a line and a hook."));

            // Dropping ten of the 25 coins leaves 15 in the slot and puts a world item entity of
            // quantity 10 on the ground.
            Do($"rclick {Slot(0)}", "rclick interaction2", "click dropTenCell");
            WaitFor(() => Name(0) == "<b>15</b> Coins" && WorldManager.Instance.Ents.Values.Any(e => e.Item?.Quantity == 10));

            // Clicking the rod equips it. The server then records item 6 in the main hand, the
            // damage text reads 6, and the sword swaps into slot 3.
            Do($"click {Slot(3)}");
            WaitFor(() => Name(3) == "Bronze sword");
            Assert.Equal((6L, "6"), (Ada.Equipped[VelteTo.ItemSlot.MainHand].Item, Text("CharacterWindow/damageText")));

            Do($"click {Slot(4)}");
            WaitFor(() => Name(4) == "" && Show("actionCanvas").Contains("DamageText(Clone): \"5\""));

            // The drag moves the coins on the client at once, with no wait. The server's record is
            // then awaited, with item 0 in slot 5 and no entry left for slot 0.
            Do($"drag {Slot(0)} {Slot(5)}");
            Assert.Equal(("", "<b>15</b> Coins"), (Name(0), Name(5)));
            WaitFor(() => Ada.Inventory.TryGetValue(5, out ItemStack coins) && coins.Item == 0 && !Ada.Inventory.ContainsKey(0));

            // Typing an amount and leaving it gives the chat its Return key back.
            Do($"rclick {Slot(5)}", "rclick interaction2", "click dropXCell", "click StatusHUD", "wait 0.1", "key Return");
            Assert.True(UIManager.Instance.ChatUI.IsChatInputOpen);
        }

        [Fact]
        public void UsingAnItemOnAnotherCombinesWhatTheServerAllows()
        {
            // interaction0 starts a use; the next click picks the target, and the server refuses
            // the fish on the pan.
            Do($"rclick {Slot(1)}", "click interaction0", $"click {Slot(2)}");
            WaitFor(() => Show("Chat").Contains("You can't use the raw fish on the frying pan."));

            // The character sheet is opened so the equipped main-hand slot can serve as the use
            // target.
            Do("key C", $"rclick {Slot(1)}", "click interaction0", "click mainhandSlot");
            WaitFor(() => Show("Chat").Contains("You cut the raw fish into bait."));
            // The fish is cut into bait that appears in slot 5, and the tool in the main hand
            // loses durability, down to 59.
            WaitFor(() => Name(1) == "Raw fish" && Name(5) == "Fish bait");
            Assert.Equal(59, UIManager.Instance.CharacterUI.MainhandSlot.Item.PropertyBag.durability);
        }

        [Fact]
        public void TheCharacterSheetShowsTheGearAndUnequippingEmptiesItsSlot()
        {
            Do("key C");
            Assert.Equal(("Bronze sword", "10", "Ada"), (Text("mainhandSlot/nameText"), Text("CharacterWindow/damageText"), Text("CharacterWindow/titleText")));
            Assert.Contains("Strength: <b>5</b>", Text("CharacterWindow/statsText"));
            Assert.StartsWith("<size=125%><b>Wanderer</b></size>", Text("classInfoText"));

            Do("click mainhandSlot");
            WaitFor(() => Show("mainhandSlot").Contains("placeholderText: \"Main Hand\"") && Name(5) == "Bronze sword");
            Assert.Equal("6", Text("CharacterWindow/damageText"));
            // Unequipping clears the server's equipped record completely, not only the client
            // slot.
            Assert.Empty(Ada.Equipped);
        }

        [Fact]
        public void DurabilityMarksAnItemDamagedThenBrokenInItsNameAndTooltip()
        {
            // The fields are written in the order InventoryAddPacket.Deserialize reads them. The
            // property bag JSON gives durability 40 of 100, which marks the item "(damaged)".
            WorldManager.Instance.HandleInventoryAddPacket(InventoryAddPacket.Deserialize(Bytes(w =>
            {
                w.WriteUInt8(6); w.WriteInt64(1); w.WriteUInt32(1); w.WriteString("{\"durability\":40,\"max_durability\":100}");
            })));
            Player.Frames(0.1f);
            Assert.Equal("Bronze sword <size=75%><color=#F77622><b>(damaged)</b></color></size>", Name(6));

            WorldManager.Instance.HandleItemPropertyBagDeltaPacket(ItemPropertyBagDeltaPacket.Deserialize(Bytes(w =>
            {
                w.WriteUInt32(1); w.WriteUInt8(6); w.WriteString("durability"); w.WriteUInt32(0); w.WriteUInt16(20);
            })));
            Player.Frames(0.1f);
            Assert.Contains("(broken)", Name(6));
            Do($"rclick {Slot(6)}");
            Assert.Contains("Durability: <color=#FF0044>20</color> / 100", Text("Tooltip/text"));
        }
    }
}
