// Stand-in of the game's server: each player's bag (16 slots) and equipment (5 slots), kept on the
// account's character, and the item actions of the client: picking up, examining, dropping,
// equipping, eating, moving, combining and unequipping. Items combine by the server's one rule:
// a blade used on raw fish (either way round) cuts it into fish bait and wears the blade.
using System.Collections.Generic;
using System.Linq;
using VelteTo;
using VelteTo.Network;
using VelteTo.Network.Packets;
using VelteTo.Resources;

namespace GameServer
{
    public partial class Session
    {
        public const int BagSlots = 16;

        private Dictionary<byte, ItemStack> Bag => Account.Character.Inventory;

        private ItemResource ItemOf(long id) => _server.Content.Items.GetItem(id);

        private void SendSystemChat(string message) => SendChat(ChatChannel.System, "", message);

        /// <summary>
        /// Puts the items into the bag: into the given slot, else onto a plain stack of the same item,
        /// else into the first free slot. False, with a chat line, when there is no room.
        /// </summary>
        internal bool AddToBag(ItemStack items, byte? into = null)
        {
            into ??= items.IsPlain ? Bag.Where(s => s.Value.Item == items.Item && s.Value.IsPlain).Select(s => (byte?)s.Key).FirstOrDefault() : null;
            into ??= Enumerable.Range(0, BagSlots).Select(i => (byte?)i).FirstOrDefault(i => !Bag.ContainsKey(i.Value));
            if (into == null)
            {
                SendSystemChat("Your inventory is full.");
                return false;
            }

            byte slot = into.Value;
            if (Bag.TryGetValue(slot, out ItemStack stack)) stack.Quantity += items.Quantity;
            else Bag[slot] = items;
            Send(20, w =>
            {
                w.WriteUInt8(slot);
                w.WriteInt64(items.Item);
                w.WriteUInt32(items.Quantity);
                w.WriteString(items.BagJson);
            });
            return true;
        }

        private bool HasRoomFor(long item) => Bag.Count < BagSlots || Bag.Values.Any(s => s.Item == item && s.IsPlain);

        /// <summary>Takes up to that many items from the slot and tells the client; what was taken, or null.</summary>
        internal ItemStack TakeFromBag(byte slot, uint quantity)
        {
            if (!Bag.TryGetValue(slot, out ItemStack stack) || quantity == 0) return null;
            quantity = System.Math.Min(quantity, stack.Quantity);
            stack.Quantity -= quantity;
            if (stack.Quantity == 0) Bag.Remove(slot);
            Send(21, w =>
            {
                w.WriteUInt8(slot);
                w.WriteUInt32(quantity);
            });
            return new ItemStack { Item = stack.Item, Quantity = quantity, Bag = stack.Bag };
        }

        private void PickUp(ServerEntity item)
        {
            if (_server.World.Find(item.NetId) == null) return;
            if (!HasRoomFor(item.ItemId))
            {
                SendSystemChat("Your inventory is full.");
                return;
            }

            _server.World.Remove(item);
            AddToBag(new ItemStack { Item = item.ItemId, Quantity = item.ItemQuantity.Value });
            ToWorld(s => s.SendDespawn(item));
        }

        private void Examine(long item) => SendSystemChat(_server.Content.Descriptions.TryGetValue(item, out string text) ? text : "Nothing is known of it.");

        private void Drop(byte slot, uint quantity)
        {
            ItemStack dropped = TakeFromBag(slot, quantity);
            if (dropped == null) return;
            ItemResource resource = ItemOf(dropped.Item);
            (float x, float z) = _entity.Position();
            ServerEntity item = _server.World.Add(new ServerEntity
            {
                Name = resource.Name, ModelId = resource.DroppedModelId, X = x, Z = z, ItemId = dropped.Item, ItemQuantity = dropped.Quantity, DroppedBy = _entity.NetId,
                Description = _server.Content.Descriptions[dropped.Item], Interactions = { InteractionType.PickUp, InteractionType.Examine },
            });
            ToWorld(s => s.SendEntity(8, item));
            item.DroppedBy = 0;
        }

        /// <summary>Equips what can be worn (a worn item in that slot comes back to the bag) and eats what can be eaten.</summary>
        private void Use(byte slot)
        {
            if (!Bag.TryGetValue(slot, out ItemStack stack)) return;
            ItemResource resource = ItemOf(stack.Item);
            if (resource.IsEquippable)
            {
                ItemSlot into = resource.Attributes.EquipmentSlot;
                if (stack.Quantity > 1 && Account.Character.Equipped.TryGetValue(into, out ItemStack current) && !HasRoomFor(current.Item))
                {
                    SendSystemChat("Your inventory is full.");
                    return;
                }

                ItemStack worn = TakeFromBag(slot, 1);
                if (Account.Character.Equipped.Remove(into, out ItemStack old)) AddToBag(old, Bag.ContainsKey(slot) ? null : slot);
                Account.Character.Equipped[into] = worn;
                GearChanged();
            }
            else if (resource.ItemType.HasFlag(ItemType.Consumable))
            {
                TakeFromBag(slot, 1);
                _entity.Hp = System.Math.Min(_entity.MaxHp, _entity.Hp.Value + resource.Attributes.HealAmount);
                ToWorld(s => s.Send(28, w =>
                {
                    w.WriteUInt64(_entity.NetId);
                    w.WriteUInt32(resource.Attributes.HealAmount);
                    w.WriteUInt8((byte)HealType.Food);
                }));
            }
        }

        private void Unequip(ItemSlot slot)
        {
            if (!Account.Character.Equipped.TryGetValue(slot, out ItemStack worn)) return;
            if (!HasRoomFor(worn.Item))
            {
                SendSystemChat("Your inventory is full.");
                return;
            }

            Account.Character.Equipped.Remove(slot);
            Send(26, w => w.WriteUInt8((byte)slot));
            AddToBag(worn);
            GearChanged();
        }

        /// <summary>Everyone sees the player's new equipment; the player gets the stats it gives.</summary>
        private void GearChanged()
        {
            ToWorld(s => s.Send(27, w => _entity.WriteState(w, 7)));
            SendStats();
        }

        private void Move(byte from, byte to)
        {
            if (from >= BagSlots || to >= BagSlots || from == to) return;
            Bag.Remove(from, out ItemStack source);
            if (Bag.Remove(to, out ItemStack target)) Bag[from] = target;
            if (source != null) Bag[to] = source;
        }

        /// <summary>Uses the item of a bag slot on another bag slot's item (targetIsBag) or on a worn item.</summary>
        private void Combine(byte source, bool targetIsBag, byte targetSlot, ItemSlot targetWorn)
        {
            ItemStack target = null;
            if (!Bag.TryGetValue(source, out ItemStack used)) return;
            if (!(targetIsBag ? Bag.TryGetValue(targetSlot, out target) : Account.Character.Equipped.TryGetValue(targetWorn, out target))) return;

            bool IsBlade(ItemStack s) => ItemOf(s.Item).Attributes.Damage > 0;
            (ItemStack blade, ItemStack fish) = IsBlade(used) ? (used, target) : (target, used);
            if (fish.Item != 3 || !IsBlade(blade))
            {
                SendSystemChat($"You can't use the {ItemOf(used.Item).Name.ToLowerInvariant()} on the {ItemOf(target.Item).Name.ToLowerInvariant()}.");
                return;
            }

            byte fishSlot = fish == used ? source : targetSlot;
            if (Bag[fishSlot].Quantity > 1 && !HasRoomFor(8))
            {
                SendSystemChat("Your inventory is full.");
                return;
            }

            TakeFromBag(fishSlot, 1);
            AddToBag(new ItemStack { Item = 8 }, Bag.ContainsKey(fishSlot) ? null : fishSlot);
            SendSystemChat("You cut the raw fish into bait.");
            if (blade.Bag.durability <= 0) return;
            blade.Bag.durability--;
            bool bladeIsWorn = !targetIsBag && blade == target;
            Send(92, w =>
            {
                w.WriteUInt32(bladeIsWorn ? 0u : 1u);
                w.WriteUInt8(bladeIsWorn ? (byte)targetWorn : blade == used ? source : targetSlot);
                w.WriteString("durability");
                w.WriteUInt32(0);
                w.WriteUInt16((ushort)blade.Bag.durability);
            });
        }
    }
}
