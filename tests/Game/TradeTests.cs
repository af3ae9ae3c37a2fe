/*
 * Drives the vault and the merchant's barter window and checks what the server settles from Ada's
 * bank, bag and the shop's stock. Each test opens its window by clicking the world point where it
 * stands and waits for the client's open flag. Bag and bank contents are read from slot names, and
 * the server's side is read directly from Ada's character. Some tests fill her bank or bag on the
 * server while a window is open, so that the next request is refused.
 */
using GameServer;
using VelteTo;
using VelteTo.Managers;
using Xunit;

namespace Tests.Game
{
    /// <summary>The vault and barter with the merchant, answered from the server's bank, bag and stock.</summary>
    public class TradeTests : PlayerTestBase
    {
        public TradeTests() => EnterWorld();

        private void OpenVault()
        {
            Do("worldclick 126 44");
            // The vault is open once the client's bank window says so.
            WaitFor(() => UIManager.Instance.BankUI.IsOpen);
        }

        private void OpenBarter()
        {
            Do("worldclick 98 36");
            WaitFor(() => UIManager.Instance.BarterUI.IsOpen);
        }

        [Fact]
        public void TheVaultTakesDepositsBeforeTheBagGivesThemUpAndGivesWithdrawalsBack()
        {
            OpenVault();
            Assert.Equal(("Vault of Galrevia", "0 / 24", "The vault is empty."), (Text("BankWindow/titleText"), Text("capacityText"), Text("bankEmptyIndicatorPanel")));
            // While the vault is open, clicks on bag slots deposit instead of using the item.
            Assert.Equal(InventoryLockType.Bank, UIManager.Instance.InventoryUI.WindowLockType);

            // One click deposits the pan; the right-click menu on the coins then deposits ten of
            // the 25.
            Do($"click {Slot(2)}", $"rclick {Slot(0)}", "rclick interaction0", "click dropTenCell");
            // 25 coins less the ten deposited leaves 15 in the bag.
            WaitFor(() => Name("BankWindow/contentRect/InventoryItem(Clone)[1]") == "<b>10</b> Coins" && Name(Slot(0)) == "<b>15</b> Coins");
            Assert.Equal(("Frying pan", "", "2 / 24"), (Name("BankWindow/contentRect/InventoryItem(Clone)[0]"), Name(Slot(2)), Text("capacityText")));

            // A click on a vault stack withdraws a single coin: 15 becomes 16 in the bag and 10
            // becomes 9 in the vault.
            Do("click BankWindow/contentRect/InventoryItem(Clone)[1]");
            WaitFor(() => Name(Slot(0)) == "<b>16</b> Coins");
            Assert.Equal("<b>9</b> Coins", Name("BankWindow/contentRect/InventoryItem(Clone)[1]"));

            Do("click depositAllButton");
            WaitFor(() => Ada.Inventory.Count == 0 && Name(Slot(0)) == "");
            // The bag's 16 coins join the vault's 9 to make 25, and its other items fill three
            // more vault slots for 5 in all.
            Assert.Equal(("<b>25</b> Coins", "5 / 24"), (Name("BankWindow/contentRect/InventoryItem(Clone)[1]"), Text("capacityText")));

            Do("key Escape");
            WaitFor(() => !UIManager.Instance.BankUI.IsOpen && !UIManager.Instance.InventoryUI.IsOpen);
        }

        [Fact]
        public void AFullVaultOrBagRefusesWithAChatLineAndNothingMoves()
        {
            // Every vault slot is taken, so the deposit that follows must be refused.
            for (byte i = 0; i < Session.BankSize; i++) Ada.Bank[i] = new ItemStack { Item = 2 };
            OpenVault();
            Do($"click {Slot(2)}");
            WaitFor(() => Show("Chat").Contains("Your bank is full."));
            Assert.Equal("Frying pan", Name(Slot(2)));

            Ada.Bank[0] = new ItemStack { Item = 7 };
            // Slots 0 to 4 already hold the start bag, so filling slots 5 up to BagSlots leaves no
            // free slot for a withdrawal.
            for (byte i = 5; i < Session.BagSlots; i++) Ada.Inventory[i] = new ItemStack { Item = 2 };
            Do("click BankWindow/contentRect/InventoryItem(Clone)[0]");
            WaitFor(() => Show("Chat").Contains("Your inventory is full."));
            // The refused withdrawal leaves the vault slot on the server as it was.
            Assert.Equal(7, Ada.Bank[0].Item);
        }

        [Fact]
        public void ABarterSwapsTheOffersAndSettlesTheCoins()
        {
            OpenBarter();
            Assert.Equal(("Barter (Harbour Stall)", "<b>10</b> Cooked fish (<color=yellow><b>8</b> c</color>)"),
                (Text("BarterWindow/titleText"), Name("shopInventoryContentRect/InventoryItem(Clone)[0]")));

            // The shop's first item goes to the shop's offer and bag slot 3 goes to Ada's offer.
            Do("click shopInventoryContentRect/InventoryItem(Clone)[0]", "click shopperInventoryContentRect/InventoryItem(Clone)[3]");
            WaitFor(() => Name("shopperBarterContentRect/InventoryItem(Clone)[1]") == "Fishing rod (<color=yellow><b>10</b> c</color>)");
            // Each side's offer gets a coin stack making up the price difference, valued at 0 c
            // itself.
            Assert.Equal(("<b>8</b> Coins (<color=yellow><b>0</b> c</color>)", "<b>10</b> Coins (<color=yellow><b>0</b> c</color>)"),
                (Name("shopperBarterContentRect/InventoryItem(Clone)[0]"), Name("shopBarterContentRect/InventoryItem(Clone)[0]")));

            Do("click confirmButton");
            WaitFor(() => !UIManager.Instance.BarterUI.IsOpen);
            Do("key I");
            // Ada ends with 25 − 8 + 10 = 27 coins, and the rod's slot is empty.
            Assert.Equal(("<b>27</b> Coins", "", "<b>2</b> Cooked fish"), (Name(Slot(0)), Name(Slot(3)), Name(Slot(4))));
        }

        [Fact]
        public void ABarterWithoutTheCoinsOrTheRoomStaysOpenAndDecliningEndsIt()
        {
            OpenBarter();
            // The refusal reaches only the log, so the console is captured to see it.
            WaitForOutput("status ErrorNotEnoughCoins", "click shopInventoryContentRect/InventoryItem(Clone)[1]", "click confirmButton");
            // A short wait gives the window time to close if it were going to.
            Player.Frames(0.1f);
            Assert.True(UIManager.Instance.BarterUI.IsOpen);
            Assert.EndsWith("[button]", Show("confirmButton").Trim());

            // The costly item is taken back out of the shop's offer and a different item is
            // offered.
            Do("rclick shopBarterContentRect/InventoryItem(Clone)[1]", "click interaction0", "click shopInventoryContentRect/InventoryItem(Clone)[2]");
            // Filling every bag slot past the coins leaves no room for the bought item.
            for (byte i = 1; i < Session.BagSlots; i++) Ada.Inventory[i] = new ItemStack { Item = 7 };
            WaitForOutput("status ErrorNotEnoughInventorySpace", "click confirmButton");
            Assert.True(UIManager.Instance.BarterUI.IsOpen);

            Do("click declineButton");
            Assert.False(UIManager.Instance.BarterUI.IsOpen);
            // Neither refused barter nor declining moves any coins.
            Assert.Equal(25u, Ada.Inventory[0].Quantity);
        }
    }
}
