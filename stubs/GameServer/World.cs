// Stand-in of the game's server: the entities of its world, and how each is written as the
// client's EntityData (a net id and its entity states, each a u32 type and its body as
// VelteTo.Network.EntityState.Deserialize reads it).
using System.Collections.Generic;
using System.Linq;
using VelteTo;
using VelteTo.Network;

namespace GameServer
{
    public partial class ServerEntity
    {
        public ulong NetId { get; set; }
        public string Name { get; set; }
        public ushort ModelId { get; set; }
        public float X { get; set; }
        public float Z { get; set; }
        public float RotationY { get; set; }
        public List<InteractionType> Interactions { get; set; } = new List<InteractionType>();
        public bool IsNpc { get; set; }
        public uint? Hp { get; set; }
        public uint MaxHp { get; set; }
        public uint? ItemQuantity { get; set; }
        public long? QuestId { get; set; }
        public long? AnimatorController { get; set; }
        public float MoveSpeed { get; set; }
        public ulong? PlayerId { get; set; }
        public Character Character { get; set; }
        /// <summary>What Examine tells of it.</summary>
        public string Description { get; set; }
        /// <summary>What it calls out now and then, if anything.</summary>
        public string[] Calls { get; set; }
        /// <summary>For an item on the ground: which item it is, and who dropped it (0 for none).</summary>
        public long ItemId { get; set; }
        public ulong DroppedBy { get; set; }

        /// <summary>The entity's states, each a type and the writer of its body.</summary>
        private List<(uint type, System.Action<NetworkBufferWriter> body)> States()
        {
            var states = new List<(uint type, System.Action<NetworkBufferWriter> body)>
            {
                (0, b => { b.WriteString(Name); b.WriteUInt16(ModelId); }),
                (1, b => { (float x, float z) = Position(); b.WriteFloat(x); b.WriteFloat(z); b.WriteFloat(0f); b.WriteFloat(RotationY); b.WriteFloat(0f); b.WriteFloat(1f); b.WriteFloat(1f); b.WriteFloat(1f); }),
            };
            if (MoveSpeed > 0f) states.Add((2, b => { b.WriteUInt64(0); b.WriteUInt8(0); b.WriteFloat(MoveSpeed); }));
            if (Hp.HasValue) states.Add((3, b => { b.WriteUInt32(Hp.Value); b.WriteUInt32(MaxHp); }));
            if (ItemQuantity.HasValue) states.Add((4, b => { b.WriteUInt32(ItemQuantity.Value); b.WriteUInt64(DroppedBy); }));
            if (Interactions.Count > 0) states.Add((5, b => { b.WriteUInt64((ulong)Interactions.Count); foreach (InteractionType i in Interactions) b.WriteUInt8((byte)i); }));
            if (PlayerId.HasValue) states.Add((6, b => b.WriteUInt64(PlayerId.Value)));
            if (Character != null) states.Add((7, WriteEquipment));
            if (IsNpc) states.Add((8, b => { }));
            if (Character != null) states.Add((10, b => { b.WriteString(Session.ClassTitle(Character.Classes)); foreach (byte c in Character.Classes) b.WriteUInt8(c); }));
            if (QuestId.HasValue) states.Add((11, b => b.WriteInt64(QuestId.Value)));
            if (AnimatorController.HasValue) states.Add((13, b => { b.WriteInt64(AnimatorController.Value); b.WriteUInt64(1); b.WriteString(AnimatorController == 0 ? CombatFlag : "IsOpen"); b.WriteUInt8((byte)(IsOpen ? 1 : 0)); }));
            if (Character != null) states.AddRange(GathererStates());
            return states;
        }

        /// <summary>The whole entity: its net id and all its states.</summary>
        public void Write(NetworkBufferWriter w)
        {
            List<(uint type, System.Action<NetworkBufferWriter> body)> states = States();
            w.WriteUInt64(NetId);
            w.WriteUInt64((ulong)states.Count);
            foreach ((uint type, System.Action<NetworkBufferWriter> body) in states)
            {
                w.WriteUInt32(type);
                body(w);
            }
        }

        /// <summary>One state of the entity, as EntityStatePacket carries it: the net id, the state's type and body.</summary>
        public void WriteState(NetworkBufferWriter w, uint type)
        {
            w.WriteUInt64(NetId);
            w.WriteUInt32(type);
            States().Single(s => s.type == type).body(w);
        }

        /// <summary>The equipment state's body values come in another order than the creation request's.</summary>
        private void WriteEquipment(NetworkBufferWriter b)
        {
            byte[] body = Character.Body;
            foreach (int i in new[] { 0, 2, 1, 3, 4, 5, 6, 7, 8 }) b.WriteUInt8(body[i]);
            b.WriteUInt64((ulong)Character.Equipped.Count);
            foreach (KeyValuePair<ItemSlot, ItemStack> item in Character.Equipped)
            {
                b.WriteUInt8((byte)item.Key);
                b.WriteInt64(item.Value.Item);
                b.WriteUInt32(item.Value.Quantity);
                b.WriteString(item.Value.BagJson);
            }
        }
    }

    public class World
    {
        private readonly List<ServerEntity> _entities = new List<ServerEntity>();
        private ulong _nextNetId = 100;

        public World()
        {
            void Npc(string name, ushort model, float x, float z, string description, params InteractionType[] interactions)
                => Add(new ServerEntity { Name = name, ModelId = model, X = x, Z = z, IsNpc = true, Description = description, Interactions = interactions.ToList() });

            Npc("Harbourmaster", 2, 104f, 48f, "She keeps the harbour's books.", InteractionType.TalkTo, InteractionType.Examine, InteractionType.WalkTo);
            _entities[^1].QuestId = 1;
            _entities[^1].MoveSpeed = 3f;
            Npc("Rat", 0, 122f, 52f, "A harbour rat.", InteractionType.Attack, InteractionType.Examine);
            _entities[^1].Hp = 5;
            _entities[^1].MaxHp = 5;
            _entities[^1].Fighter = new Fighter(2, 0, 0.7f, 0.2f, 0.1f, 0.25f);
            Npc("Merchant", 2, 98f, 36f, "He sells what the boats bring.", InteractionType.Barter, InteractionType.TalkTo, InteractionType.Examine);
            _entities[^1].Calls = new[] { "Fresh from the boats! Fish, pans and blades!", "Fair prices at the harbour stall!" };
            _entities[^1].Shop = new Shop { Name = "Harbour Stall", Stock = { (4, 8, 10), (2, 30, 2), (5, 12, 3), (6, 15, 3) } };
            Npc("Stove", 6, 118f, 46f, "A hot iron stove.", InteractionType.CookOn, InteractionType.Examine);
            Npc("Furnace", 6, 92f, 28f, "Hot enough to melt ore.", InteractionType.SmeltAt, InteractionType.Examine);
            Npc("Anvil", 7, 88f, 44f, "A smith's anvil.", InteractionType.Craft, InteractionType.Examine);
            Npc("Altar", 8, 100f, 60f, "Old stones that hum.", InteractionType.PerformRitual, InteractionType.Examine);
            Npc("Vault", 9, 126f, 44f, "The harbour's vault.", InteractionType.AccessVault, InteractionType.Examine);
            Npc("Fishing spot", 4, 120f, 16f, "Fish swim here.", InteractionType.Fish, InteractionType.Examine);
            Npc("Berry bush", 1, 94f, 52f, "Ripe berries.", InteractionType.Forage, InteractionType.Examine);
            Npc("Copper rock", 5, 84f, 34f, "Green streaks of copper.", InteractionType.Mine, InteractionType.Examine);
            Npc("Chest", 3, 130f, 56f, "A sturdy chest.", InteractionType.Open, InteractionType.Examine);
            _entities[^1].AnimatorController = 1;
            _entities[^1].Contents = new List<ItemStack> { new ItemStack { Item = 0, Quantity = 20 }, new ItemStack { Item = 2 } };
            Add(new ServerEntity { Name = "Coins", ModelId = 10, X = 112f, Z = 46f, ItemQuantity = 12, ItemId = 0, Description = "Shiny coins.", Interactions = { InteractionType.PickUp, InteractionType.Examine } });
            Add(new ServerEntity { Name = "Raw fish", ModelId = 13, X = 112.4f, Z = 46.2f, ItemQuantity = 1, ItemId = 3, Description = "A fish, still wet.", Interactions = { InteractionType.PickUp, InteractionType.Examine } });
            Add(new ServerEntity { Name = "Copper ore", ModelId = 17, X = 96f, Z = 32f, ItemQuantity = 4, ItemId = 7, Description = "Green-streaked ore.", Interactions = { InteractionType.PickUp, InteractionType.Examine } });
            Add(new ServerEntity { Name = "Bram", ModelId = 2, X = 106f, Z = 30f, PlayerId = 2001, MoveSpeed = 4.5f, Hp = 20, MaxHp = 20, Description = "Another player.",
                Character = new Character { Name = "Bram", Classes = new byte[] { 0, 5, 3, 0 } }, Interactions = { InteractionType.WalkTo, InteractionType.Examine } });
            Npc("Map board", 0, 116f, 40f, "A map of the harbour and the land around it.", InteractionType.Open, InteractionType.Examine);
        }

        public IReadOnlyList<ServerEntity> Entities { get { lock (_entities) return _entities.ToList(); } }

        public ServerEntity Add(ServerEntity entity)
        {
            lock (_entities)
            {
                entity.NetId = _nextNetId++;
                _entities.Add(entity);
            }
            return entity;
        }

        public void Remove(ServerEntity entity)
        {
            lock (_entities) _entities.Remove(entity);
        }

        public ServerEntity Find(ulong netId) => Entities.FirstOrDefault(e => e.NetId == netId);
    }
}
