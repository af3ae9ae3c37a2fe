// Stand-in of the game's server: what a logged-in player does in the world.
using System.Collections.Generic;
using System.Linq;
using VelteTo;
using VelteTo.Network;
using VelteTo.Network.Packets;

namespace GameServer
{
    public partial class Session
    {
        private ServerEntity _entity;
        private bool _isAwaitingLoadAck;

        private partial bool HandleGame(byte packetId, NetworkBufferReader reader)
        {
            if (Account?.Character == null) return false;
            switch (packetId)
            {
                case 2: HandleLoadComplete(); return true;
                case 4: HandleMoveRequest(reader.ReadFloat(), reader.ReadFloat()); return true;
                case 11: HandleInteract(_server.World.Find(reader.ReadUInt64()), (InteractionType)reader.ReadUInt8()); return true;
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
                PlayerId = Account.PlayerId, Character = c, Description = "A fellow adventurer.", Interactions = { InteractionType.WalkTo, InteractionType.Examine },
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

        private void SendPlayerData()
        {
            Character c = Account.Character;
            Send(17, w =>
            {
                w.WriteUInt64((ulong)System.Enum.GetValues(typeof(Skill)).Length);
                foreach (Skill skill in System.Enum.GetValues(typeof(Skill)))
                {
                    w.WriteUInt8((byte)skill);
                    w.WriteUInt32(1);
                    w.WriteUInt32(0);
                    w.WriteUInt32(0);
                    w.WriteUInt32(100);
                }
            });
            Send(18, w =>
            {
                var stats = new (Stat, uint)[] { (Stat.Stamina, c.Stats[0]), (Stat.Strength, c.Stats[1]), (Stat.Smarts, c.Stats[2]), (Stat.Speed, c.Stats[3]), (Stat.Armor, 0), (Stat.Damage, 1u + c.Stats[1]) };
                w.WriteUInt64((ulong)stats.Length);
                foreach ((Stat stat, uint value) in stats)
                {
                    w.WriteUInt8((byte)stat);
                    w.WriteUInt32(value);
                }
                w.WriteUInt32(_entity.MaxHp);
                foreach (float f in new[] { 0.8f, 0.05f + c.Stats[3] * 0.01f, 0.1f, 0.02f * c.Stats[2], 0.05f * c.Classes[0], 0.05f * c.Classes[1], 0.05f * c.Classes[2] }) w.WriteFloat(f);
                w.WriteUInt64(0);
            });
            SendInventory();
            Send(93, w =>
            {
                w.WriteUInt64(1);
                w.WriteInt64(1);
                w.WriteString("A Helping Hand");
                w.WriteUInt8((byte)QuestCompletionState.NotStarted);
            });
        }

        private void SendInventory() => Send(19, w =>
        {
            Dictionary<byte, (long item, uint quantity)> inventory = Account.Character.Inventory;
            w.WriteUInt64((ulong)inventory.Count);
            foreach (KeyValuePair<byte, (long item, uint quantity)> slot in inventory.OrderBy(s => s.Key))
            {
                w.WriteUInt8(slot.Key);
                w.WriteInt64(slot.Value.item);
                w.WriteUInt32(slot.Value.quantity);
                w.WriteString("");
            }
        });

        private void HandleMoveRequest(float x, float z)
        {
            if (_entity == null) return;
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
        /// with the entity's description in the chat.
        /// </summary>
        private void HandleInteract(ServerEntity target, InteractionType interaction)
        {
            if (_entity == null || target == null || !target.Interactions.Contains(interaction)) return;
            Server.Log($"{_entity.Name}: {interaction} {target.Name}");
            if (interaction == InteractionType.WalkTo)
            {
                (float x, float z) = target.Position();
                (float fromX, float fromZ) = _entity.Position();
                UnityEngine.Vector2 side = new UnityEngine.Vector2(fromX - x, fromZ - z).normalized * Movement.TileSize;
                List<(float x, float z)> path = Movement.FindPath(_server.Content.Map, fromX, fromZ, x + side.x, z + side.y);
                if (path != null) WalkAlong(_entity, path);
                return;
            }

            if (_entity.IsMoving)
            {
                _entity.Walk(new List<(float x, float z)>());
                Send(13, w => w.WriteUInt64(_entity.NetId));
                Broadcast(s => s.Send(13, w => w.WriteUInt64(_entity.NetId)));
            }

            if (interaction == InteractionType.Examine) SendChat(ChatChannel.System, "", target.Description);
            if (interaction == InteractionType.Open && target.Name == "Map board") Send(89, w => { });
        }

        internal void SendChat(ChatChannel channel, string sender, string message) => Send(5, w =>
        {
            w.WriteUInt64(0);
            w.WriteString(sender);
            w.WriteUInt8((byte)channel);
            w.WriteString(message);
        });

        /// <summary>Takes the player's entity out of the world when the client leaves.</summary>
        private void LeaveWorld()
        {
            if (_entity == null) return;
            _server.World.Remove(_entity);
            Broadcast(s => s.SendDespawn(_entity));
            _entity = null;
        }
    }
}
