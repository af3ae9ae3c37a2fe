// Stand-in of the game's server: what a logged-in player does in the world.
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
        private ServerEntity _entity;
        private bool _isAwaitingLoadAck;
        /// <summary>Counts the player's moves and interactions: a later one cancels what an earlier one set off.</summary>
        private int _errand;

        private partial bool HandleGame(byte packetId, NetworkBufferReader reader)
        {
            if (Account?.Character == null) return false;
            switch (packetId)
            {
                case 2: HandleLoadComplete(); return true;
                case 4: HandleMoveRequest(reader.ReadFloat(), reader.ReadFloat()); return true;
                case 5: HandleChatRequest(reader.ReadString()); return true;
                case 11: HandleInteract(_server.World.Find(reader.ReadUInt64()), (InteractionType)reader.ReadUInt8()); return true;
                case 22: Examine(reader.ReadInt64()); return true;
                case 44: CloseBarter((BarterStatus)reader.ReadUInt8()); return true;
                case 46: MoveBarterItem((BarterInventoryItemArea)reader.ReadUInt8(), reader.ReadUInt8(), reader.ReadUInt32()); return true;
                case 67: Deposit(reader.ReadUInt8(), reader.ReadUInt32()); return true;
                case 69: Withdraw(reader.ReadUInt8(), reader.ReadUInt32()); return true;
                case 71: CloseBank(); return true;
                case 79: Deposit(null, 0); return true;
                case 87: MoveInBank(reader.ReadUInt8(), reader.ReadUInt8()); return true;
                case 24: Drop(reader.ReadUInt8(), reader.ReadUInt32()); return true;
                case 25: Use(reader.ReadUInt8()); return true;
                case 26: Unequip((ItemSlot)reader.ReadUInt8()); return true;
                case 31: CloseCooking(); return true;
                case 33: AddToCooking((CookingSlotType)reader.ReadUInt8(), reader.ReadUInt8(), reader.ReadUInt8()); return true;
                case 34: RemoveFromCooking((CookingSlotType)reader.ReadUInt8(), reader.ReadUInt8()); return true;
                case 37: BeginCooking(reader.ReadUInt32()); return true;
                case 40: SendSkillGuide((Skill)reader.ReadUInt8()); return true;
                case 59: HandleDialogOption(reader.ReadUInt8()); return true;
                case 72: Combine(reader.ReadUInt8(), reader.ReadUInt8() == 1, reader.ReadUInt8(), (ItemSlot)reader.ReadUInt8()); return true;
                case 74: CloseCrafting(); return true;
                case 76: Craft(reader.ReadInt64()); return true;
                case 78: HandleBugReport(reader.ReadString()); return true;
                case 81: CloseRituals(); return true;
                case 83: CastRitual(reader.ReadUInt64(), reader.ReadInt64()); return true;
                case 86: Move(reader.ReadUInt8(), reader.ReadUInt8()); return true;
                case 94: SendQuest(reader.ReadInt64()); return true;
                default: return false;
            }
        }

        /// <summary>
        /// The first LoadComplete of a game scene is answered with a full sync of the world; the
        /// client answers that with another LoadComplete, which brings the player's own data.
        /// </summary>
        private void HandleLoadComplete()
        {
            if (_isAwaitingLoadAck)
            {
                // Sent on the world's next tick (four a second, as NetworkManager.ServerWorldTicksPerSecond says).
                _isAwaitingLoadAck = false;
                System.Threading.Tasks.Task.Delay(1000 / VelteTo.Managers.NetworkManager.ServerWorldTicksPerSecond).ContinueWith(_ => SendPlayerData());
                return;
            }

            if (_entity != null) return;
            Character c = Account.Character;
            _entity = _server.World.Add(new ServerEntity
            {
                Name = c.Name, ModelId = 2, X = c.X, Z = c.Z, MoveSpeed = 4.5f, Hp = 10u + c.Stats[0] * 2u, MaxHp = 10u + c.Stats[0] * 2u,
                PlayerId = Account.PlayerId, Character = c, AnimatorController = 0, Description = "A fellow adventurer.", Interactions = { InteractionType.WalkTo, InteractionType.Examine },
            });
            Server.Log($"{c.Name} enters the world as entity {_entity.NetId}");
            SendWorldEntities(_server.World.Entities, new List<ulong>(), true);
            _isAwaitingLoadAck = true;
            Broadcast(s => s.SendEntity(8, _entity));
        }

        private (int x, int y) ChunkOf(ServerEntity e) => ((int)(e.X / 48f), (int)(e.Z / 48f));

        private void SendWorldEntities(IReadOnlyList<ServerEntity> entities, List<ulong> removed, bool isFullSync) => Send(29, w =>
        {
            (int x, int y) = ChunkOf(_entity);
            w.WriteUInt32((uint)x);
            w.WriteUInt32((uint)y);
            w.WriteUInt64((ulong)entities.Count);
            foreach (ServerEntity e in entities) e.Write(w);
            w.WriteUInt64((ulong)removed.Count);
            foreach (ulong id in removed) w.WriteUInt64(id);
            w.WriteUInt8((byte)(isFullSync ? 1 : 0));
        });

        /// <summary>SpawnEntity (8) or EntityState-style packets carrying a whole entity.</summary>
        private void SendEntity(byte packetId, ServerEntity entity) => Send(packetId, entity.Write);

        private void SendDespawn(ServerEntity entity) => Send(9, w => w.WriteUInt64(entity.NetId));

        /// <summary>Runs the action for every other session whose player is in the world.</summary>
        private void Broadcast(System.Action<Session> action)
        {
            foreach (Session s in _server.Sessions.Where(s => s != this && s.IsInWorld)) action(s);
        }

        internal bool IsInWorld => _entity != null && !_isAwaitingLoadAck;

        /// <summary>The world's tick (four a second) for this player: what it is doing over time goes on.</summary>
        internal void Tick()
        {
            TickCombat();
            TickCooking();
            TickSpellEffects();
        }

        private void SendPlayerData()
        {
            SendSkills();
            SendStats();
            SendInventory();
            SendQuestLog(QuestBook.Keys);
        }

        /// <summary>The player's stats (armour and damage with what is worn), bonuses, class bonuses and spell effects.</summary>
        private void SendStats() => Send(18, w =>
        {
            Character c = Account.Character;
            Fighter fighter = Fighter.Of(c, _server.Content.Items);
            var stats = new (Stat, uint)[] { (Stat.Stamina, c.Stats[0]), (Stat.Strength, c.Stats[1]), (Stat.Smarts, c.Stats[2]), (Stat.Speed, c.Stats[3]), (Stat.Armor, fighter.Armor), (Stat.Damage, fighter.Damage) };
            w.WriteUInt64((ulong)stats.Length);
            foreach ((Stat stat, uint value) in stats)
            {
                w.WriteUInt8((byte)stat);
                w.WriteUInt32(value);
            }
            w.WriteUInt32(_entity.MaxHp);
            foreach (float f in new[] { fighter.Hit, fighter.Dodge, fighter.Block, 0.02f * c.Stats[2], 0.05f * c.Classes[0], 0.05f * c.Classes[1], 0.05f * c.Classes[2] }) w.WriteFloat(f);
            WriteSpellEffects(w);
        });

        private void SendInventory() => Send(19, w => WriteSlots(w, Account.Character.Inventory));

        /// <summary>A bag's or bank's slots as the client reads them: each slot, item, quantity and property bag.</summary>
        private static void WriteSlots(NetworkBufferWriter w, Dictionary<byte, ItemStack> slots)
        {
            w.WriteUInt64((ulong)slots.Count);
            foreach (KeyValuePair<byte, ItemStack> slot in slots.OrderBy(s => s.Key))
            {
                w.WriteUInt8(slot.Key);
                w.WriteInt64(slot.Value.Item);
                w.WriteUInt32(slot.Value.Quantity);
                w.WriteString(slot.Value.BagJson);
            }
        }

        private void HandleMoveRequest(float x, float z)
        {
            if (_entity == null) return;
            _errand++;
            StopCombat();
            StopGathering();
            (float fromX, float fromZ) = _entity.Position();
            List<(float x, float z)> path = Movement.FindPath(_server.Content.Map, fromX, fromZ, x, z);
            if (path == null)
            {
                Send(85, w => { });
                return;
            }

            WalkAlong(_entity, path);
        }

        /// <summary>Sets the entity walking and tells every player in the world, this one included.</summary>
        private void WalkAlong(ServerEntity entity, List<(float x, float z)> path)
        {
            entity.Walk(path);
            SendMove(entity, path);
            Broadcast(s => s.SendMove(entity, path));
        }

        internal void SendMove(ServerEntity entity, List<(float x, float z)> path) => Send(4, w =>
        {
            w.WriteUInt64(entity.NetId);
            w.WriteUInt64((ulong)path.Count);
            foreach ((float x, float z) in path)
            {
                w.WriteFloat(x);
                w.WriteFloat(z);
            }
        });

        /// <summary>
        /// Walking to an entity walks there; any other interaction first halts a walk. Examine answers
        /// with the entity's description in the chat; Attack starts a fight; a station's interaction
        /// walks beside it and opens its window. Any interaction but attacking the same target again
        /// ends a fight; any interaction ends fishing, mining and a dialog.
        /// </summary>
        private void HandleInteract(ServerEntity target, InteractionType interaction)
        {
            if (_entity == null || target == null || !target.Interactions.Contains(interaction)) return;
            Server.Log($"{_entity.Name}: {interaction} {target.Name}");
            _errand++;
            if (interaction != InteractionType.Attack || target != _combatTarget) StopCombat();
            StopGathering();
            if (interaction == InteractionType.WalkTo)
            {
                WalkThen(target, false, null);
                return;
            }

            if (_entity.IsMoving)
            {
                _entity.Walk(new List<(float x, float z)>());
                Send(13, w => w.WriteUInt64(_entity.NetId));
                Broadcast(s => s.Send(13, w => w.WriteUInt64(_entity.NetId)));
            }

            if (interaction == InteractionType.Examine) SendChat(ChatChannel.System, "", target.Description);
            if (interaction == InteractionType.TalkTo) ToWorld(s => s.SendSpeak(target, $"Good day, {_entity.Name}!"));
            if (interaction == InteractionType.TalkTo) WalkThen(target, false, () => Talk(target));
            if (interaction == InteractionType.Fish) Fish(target);
            if (interaction == InteractionType.Mine) WalkThen(target, false, () => Mine(target));
            if (interaction == InteractionType.Forage) WalkThen(target, false, Forage);
            if (interaction == InteractionType.Open && target.Contents != null) WalkThen(target, false, () => OpenChest(target));
            if (interaction == InteractionType.PickUp) WalkThen(target, true, () => PickUp(target));
            if (interaction == InteractionType.AccessVault) WalkThen(target, false, OpenBank);
            if (interaction == InteractionType.Barter && target.Shop != null) WalkThen(target, false, () => OpenBarter(target.Shop));
            if (interaction == InteractionType.Attack) StartCombat(target);
            if (interaction == InteractionType.Open && target.Name == "Map board") Send(89, w => { });
            if (interaction == InteractionType.CookOn || interaction == InteractionType.SmeltAt) WalkThen(target, false, () => OpenCooking(target, interaction == InteractionType.SmeltAt));
            if (interaction == InteractionType.Craft) WalkThen(target, false, () => OpenCrafting(target));
            if (interaction == InteractionType.PerformRitual) WalkThen(target, false, () => OpenRituals(target));
        }

        private float DistanceTo(ServerEntity target)
        {
            (float x, float z) = target.Position();
            (float fromX, float fromZ) = _entity.Position();
            return new UnityEngine.Vector2(x - fromX, z - fromZ).magnitude;
        }

        /// <summary>Runs the action after that many seconds, unless the player has moved or interacted again since.</summary>
        private void After(float seconds, System.Action action)
        {
            int errand = _errand;
            System.Threading.Tasks.Task.Delay((int)(seconds * 1000f)).ContinueWith(_ =>
            {
                lock (_gate)
                {
                    if (errand == _errand && _entity != null) action();
                }
            });
        }

        /// <summary>
        /// Walks the player onto the target's place, or beside it (a tile away on the player's side),
        /// then runs the action there; at once when the player is there already.
        /// </summary>
        private void WalkThen(ServerEntity target, bool onto, System.Action action)
        {
            if (DistanceTo(target) <= (onto ? 0.5f : Reach))
            {
                action?.Invoke();
                return;
            }

            (float x, float z) = target.Position();
            (float fromX, float fromZ) = _entity.Position();
            UnityEngine.Vector2 side = onto ? UnityEngine.Vector2.zero : new UnityEngine.Vector2(fromX - x, fromZ - z).normalized * Movement.TileSize;
            WalkThen((x + side.x, z + side.y), action);
        }

        /// <summary>Walks the player to the point, then runs the action on arrival.</summary>
        private void WalkThen((float x, float z) to, System.Action action)
        {
            (float fromX, float fromZ) = _entity.Position();
            List<(float x, float z)> path = Movement.FindPath(_server.Content.Map, fromX, fromZ, to.x, to.z);
            if (path == null) return;
            WalkAlong(_entity, path);
            if (action != null) After(Movement.Length((fromX, fromZ), path) / _entity.MoveSpeed, action);
        }

        internal void SendChat(ChatChannel channel, string sender, string message, ulong playerId = 0) => Send(5, w =>
        {
            w.WriteUInt64(playerId);
            w.WriteString(sender);
            w.WriteUInt8((byte)channel);
            w.WriteString(message);
        });

        /// <summary>Takes the player's entity out of the world when the client leaves.</summary>
        private void LeaveWorld()
        {
            if (_entity == null) return;
            lock (_combatLock) _combatTarget = null;
            _server.World.Remove(_entity);
            Broadcast(s => s.SendDespawn(_entity));
            _entity = null;
        }
    }
}
