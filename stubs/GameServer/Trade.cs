// Stand-in of the game's server: the vault (each character's bank) and barter with a shop. The bank
// takes what the bag gives (onto a plain stack of the same item, else into a free slot) and gives it
// back. A barter keeps both offers: the player's items, which the shop buys at their value, and the
// shop's, which it sells at its prices; the coins each side offers follow from them, and an accepted
// barter swaps the items and settles the coins.
using System.Collections.Generic;
using System.Linq;
using VelteTo;
using VelteTo.Network;
using VelteTo.Network.Packets;

namespace GameServer
{
    /// <summary>What a shop sells (item, price, how many it has) and whether it buys and sells.</summary>
    public class Shop
    {
        public string Name { get; set; }
        public bool Buys { get; set; } = true;
        public bool Sells { get; set; } = true;
        public List<(long item, uint price, uint quantity)> Stock { get; set; } = new List<(long, uint, uint)>();
    }

    public partial class ServerEntity
    {
        public Shop Shop { get; set; }
    }

    public partial class Session
    {
        public const byte BankSize = 24;
        private const int BarterSlots = 20;
        /// <summary>The status of a barter that closed as asked (the client names only the two errors).</summary>
        private const byte BarterDone = 2;

        private bool _isBankOpen;
        private Shop _shop;
        /// <summary>The offers of the barter: per offer slot, the bag slot (or shop entry) and how many.</summary>
        private (byte from, uint quantity)?[] _playerOffer, _shopOffer;

        private Dictionary<byte, ItemStack> Bank => Account.Character.Bank;

        /// <summary>The slot, then the other slots that hold its item, in order.</summary>
        private static List<byte> SlotFirst(Dictionary<byte, ItemStack> slots, byte slot)
            => slots.Where(s => s.Value.Item == slots[slot].Item).Select(s => s.Key).OrderBy(s => s != slot).ThenBy(s => s).ToList();

        private void OpenBank()
        {
            _isBankOpen = true;
            Send(65, w =>
            {
                WriteSlots(w, Bank);
                w.WriteUInt8(BankSize);
            });
        }

        /// <summary>The bank slot the items go to: a plain stack of the same item, else the first free slot; null when full.</summary>
        private byte? BankSlotFor(ItemStack items) =>
            (items.IsPlain ? Bank.Where(s => s.Value.Item == items.Item && s.Value.IsPlain).Select(s => (byte?)s.Key).FirstOrDefault() : null)
            ?? Enumerable.Range(0, BankSize).Select(i => (byte?)i).FirstOrDefault(i => !Bank.ContainsKey(i.Value));

        /// <summary>
        /// Deposits that many of the bag slot's item, taking from its other stacks when the slot holds
        /// fewer, or (slot null) everything in the bag. The bank hears of it before the bag.
        /// </summary>
        private void Deposit(byte? slot, uint quantity)
        {
            if (!_isBankOpen) return;
            IEnumerable<byte> from = slot == null ? Bag.Keys.OrderBy(s => s).ToList()
                : Bag.ContainsKey(slot.Value) ? SlotFirst(Bag, slot.Value) : new List<byte>();
            var deposits = new List<(byte from, byte to, uint quantity)>();
            foreach (byte bagSlot in from)
            {
                if (slot != null && quantity == 0) break;
                ItemStack stack = Bag[bagSlot];
                uint count = slot == null ? stack.Quantity : System.Math.Min(quantity, stack.Quantity);
                byte? to = BankSlotFor(stack);
                if (to == null)
                {
                    SendSystemChat("Your bank is full.");
                    break;
                }

                if (Bank.TryGetValue(to.Value, out ItemStack banked)) banked.Quantity += count;
                else Bank[to.Value] = new ItemStack { Item = stack.Item, Quantity = count, Bag = stack.Bag };
                deposits.Add((bagSlot, to.Value, count));
                quantity -= System.Math.Min(quantity, count);
            }

            if (deposits.Count == 0) return;
            Send(68, w =>
            {
                w.WriteUInt64((ulong)deposits.Count);
                foreach ((byte bagSlot, byte to, uint count) in deposits)
                {
                    w.WriteUInt8(bagSlot);
                    w.WriteUInt8(to);
                    w.WriteUInt32(count);
                }
            });
            foreach ((byte bagSlot, _, uint count) in deposits) TakeFromBag(bagSlot, count);
        }

        /// <summary>Withdraws that many of the bank slot's item (from its other stacks too when it holds fewer) into the bag.</summary>
        private void Withdraw(byte slot, uint quantity)
        {
            if (!_isBankOpen || !Bank.ContainsKey(slot)) return;
            foreach (byte bankSlot in SlotFirst(Bank, slot))
            {
                if (quantity == 0) return;
                ItemStack stack = Bank[bankSlot];
                if (!HasRoomFor(stack.Item) || !stack.IsPlain && Bag.Count >= BagSlots)
                {
                    SendSystemChat("Your inventory is full.");
                    return;
                }

                uint count = System.Math.Min(quantity, stack.Quantity);
                stack.Quantity -= count;
                if (stack.Quantity == 0) Bank.Remove(bankSlot);
                Send(70, w =>
                {
                    w.WriteUInt8(bankSlot);
                    w.WriteUInt32(count);
                });
                AddToBag(new ItemStack { Item = stack.Item, Quantity = count, Bag = stack.Bag });
                quantity -= count;
            }
        }

        private void MoveInBank(byte from, byte to)
        {
            if (!_isBankOpen || from >= BankSize || to >= BankSize || from == to) return;
            Bank.Remove(from, out ItemStack source);
            if (Bank.Remove(to, out ItemStack target)) Bank[from] = target;
            if (source != null) Bank[to] = source;
        }

        private void CloseBank()
        {
            if (!_isBankOpen) return;
            _isBankOpen = false;
            Send(66, w => { });
        }

        private uint Price(long item) => ItemOf(item).Value;

        private void OpenBarter(Shop shop)
        {
            _shop = shop;
            _playerOffer = new (byte, uint)?[BarterSlots];
            _shopOffer = new (byte, uint)?[BarterSlots];
            Send(43, w =>
            {
                w.WriteUInt64((ulong)Bag.Count);
                foreach (KeyValuePair<byte, ItemStack> slot in Bag.OrderBy(s => s.Key))
                {
                    w.WriteUInt8(slot.Key);
                    w.WriteUInt32(Price(slot.Value.Item));
                }
                w.WriteUInt64((ulong)shop.Stock.Count);
                foreach ((long item, uint price, uint quantity) in shop.Stock)
                {
                    w.WriteInt64(item);
                    w.WriteUInt32(price);
                    w.WriteUInt32(quantity);
                }
                w.WriteUInt8((byte)(shop.Buys ? 1 : 0));
                w.WriteUInt8((byte)(shop.Sells ? 1 : 0));
                w.WriteString(shop.Name);
            });
        }

        private static uint Offered((byte from, uint quantity)?[] offer, byte from) => (uint)offer.Where(o => o?.from == from).Sum(o => o.Value.quantity);

        /// <summary>
        /// Moves up to that many items from one barter area to the other: the player's bag to the
        /// player's offer (from the slot, then its item's other stacks) or back, the shop's stock to
        /// the shop's offer or back; then tells the client the moves and the new coin offers.
        /// </summary>
        private void MoveBarterItem(BarterInventoryItemArea area, byte slot, uint quantity)
        {
            if (_shop == null) return;
            var moves = new List<(byte from, byte to, uint quantity)>();
            if (area == BarterInventoryItemArea.ShopperInventory || area == BarterInventoryItemArea.Shop)
            {
                bool isPlayers = area == BarterInventoryItemArea.ShopperInventory;
                if (isPlayers ? !_shop.Buys || !Bag.ContainsKey(slot) : !_shop.Sells || slot >= _shop.Stock.Count) return;
                (byte from, uint quantity)?[] offer = isPlayers ? _playerOffer : _shopOffer;
                IEnumerable<byte> sources = isPlayers ? SlotFirst(Bag, slot) : new List<byte> { slot };
                foreach (byte from in sources)
                {
                    uint count = System.Math.Min(quantity, (isPlayers ? Bag[from].Quantity : _shop.Stock[from].quantity) - Offered(offer, from));
                    int to = System.Array.FindIndex(offer, o => o?.from == from);
                    if (to < 0) to = System.Array.FindIndex(offer, o => o == null);
                    if (count == 0 || to < 0) continue;
                    offer[to] = (from, Offered(offer, from) + count);
                    moves.Add((from, (byte)to, count));
                    quantity -= count;
                }
            }
            else
            {
                (byte from, uint quantity)?[] offer = area == BarterInventoryItemArea.ShopperBarter ? _playerOffer : _shopOffer;
                if (slot >= BarterSlots || offer[slot] == null) return;
                (byte from, uint offered) = offer[slot].Value;
                uint count = System.Math.Min(quantity, offered);
                offer[slot] = count == offered ? null : (from, offered - count);
                moves.Add((slot, from, count));
            }

            if (moves.Count == 0) return;
            Send(47, w =>
            {
                w.WriteUInt32(CoinOffer(true));
                w.WriteUInt32(CoinOffer(false));
                w.WriteUInt8((byte)area);
                w.WriteUInt64((ulong)moves.Count);
                foreach ((byte from, byte to, uint count) in moves)
                {
                    w.WriteUInt8(from);
                    w.WriteUInt8(to);
                    w.WriteUInt32(count);
                }
            });
        }

        /// <summary>What an offer's items are worth: the player pays for the shop's, the shop for the player's.</summary>
        private uint CoinOffer(bool shops) => (uint)(shops ? _shopOffer : _playerOffer).Where(o => o != null)
            .Sum(o => (shops ? _shop.Stock[o.Value.from].price : Price(Bag[o.Value.from].Item)) * o.Value.quantity);

        /// <summary>
        /// Declined, the barter ends. Accepted, the offers are swapped and the coins settled, unless the
        /// player lacks the coins or the bag the room (the barter then stays open).
        /// </summary>
        private void CloseBarter(BarterStatus status)
        {
            if (_shop == null) return;
            if (status == BarterStatus.Declined)
            {
                _shop = null;
                return;
            }

            uint pay = CoinOffer(true), paid = CoinOffer(false);
            List<(byte slot, uint quantity)> given = _playerOffer.Where(o => o != null).Select(o => o.Value).ToList();
            uint coins = (uint)Bag.Where(s => s.Value.Item == 0).Sum(s => s.Value.Quantity - given.Where(g => g.slot == s.Key).Sum(g => g.quantity));
            List<ItemStack> kept = Bag.Where(s => given.All(g => g.slot != s.Key || g.quantity < s.Value.Quantity)).Select(s => s.Value).ToList();
            IEnumerable<long> incoming = _shopOffer.Where(o => o != null).Select(o => _shop.Stock[o.Value.from].item).Concat(paid > pay ? new[] { 0L } : new long[0]);
            int needed = incoming.Distinct().Count(item => !kept.Any(s => s.Item == item && s.IsPlain));
            if (pay > paid && coins < pay - paid)
            {
                Send(45, w => w.WriteUInt8((byte)BarterCloseStatus.ErrorNotEnoughCoins));
                return;
            }

            if (needed > BagSlots - kept.Count)
            {
                Send(45, w => w.WriteUInt8((byte)BarterCloseStatus.ErrorNotEnoughInventorySpace));
                return;
            }

            foreach ((byte slot, uint quantity) in given) TakeFromBag(slot, quantity);
            foreach ((byte from, uint quantity) in _shopOffer.Where(o => o != null).Select(o => o.Value))
            {
                (long item, uint price, uint stock) = _shop.Stock[from];
                _shop.Stock[from] = (item, price, stock - quantity);
                AddToBag(new ItemStack { Item = item, Quantity = quantity });
            }

            if (paid > pay) AddToBag(new ItemStack { Item = 0, Quantity = paid - pay });
            if (pay > paid) TakeMaterials(new[] { (0L, pay - paid) });

            Server.Log($"{_entity.Name} bartered with {_shop.Name}");
            _shop = null;
            Send(45, w => w.WriteUInt8(BarterDone));
        }
    }
}
