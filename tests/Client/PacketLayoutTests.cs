/*
 * Checks each packet's wire layout with shared helpers: Out and Is render a request as its id and
 * the hex of its payload, In builds a server payload, decodes it directly and again through
 * NetworkManager's dispatch, and Strings, Info and Health write sub-layouts several packets share.
 * The expected bytes show the conventions the packets here keep: integers and floats most
 * significant byte first, strings as an 8-byte length then UTF-8 bytes, lists as an 8-byte count
 * then their elements, enums and flags as one byte. Each test gets its own NetworkManager on a
 * GameObject made after EngineHost.Reset.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using VelteTo;
using VelteTo.Managers;
using VelteTo.Network;
using VelteTo.Network.Packets;
using Xunit;

namespace Tests.Client
{
    /// <summary>
    /// The wire layout of every packet: requests are serialized and compared byte for byte (with their
    /// packet id); the server's packets are written field by field, framed and dispatched through
    /// NetworkManager.DeserializePacket, and read back whole.
    /// </summary>
    public class PacketLayoutTests : IDisposable
    {
        /// <summary>
        /// DeserializePacket is private, so it is looked up once by reflection and invoked on the
        /// test's manager inside In.
        /// </summary>
        static readonly MethodInfo Dispatch = typeof(NetworkManager).GetMethod("DeserializePacket", BindingFlags.Instance | BindingFlags.NonPublic);
        readonly NetworkManager _manager;

        public PacketLayoutTests()
        {
            EngineHost.Reset();
            // Dispatch runs on this component, made after the reset, so no earlier test's manager
            // takes part.
            _manager = new GameObject("Network").AddComponent<NetworkManager>();
        }

        public void Dispose() => EngineHost.Reset();

        /// <summary>"id:HEX" of the serialized request; spaces in expectations are for reading.</summary>
        static string Out(NetworkPacket p)
        {
            var w = new NetworkBufferWriter(new NetworkBuffer());
            p.Serialize(w);
            // Convert.ToHexString gives uppercase, so expectations are written in uppercase; only
            // the first Offset bytes count, since the buffer can be larger. The id prints in
            // decimal, as in "63:".
            return $"{p.PacketId}:{Convert.ToHexString(w.Buffer.Data, 0, w.Offset)}";
        }

        /// <summary>
        /// Spaces are removed only from the expectation, so they can mark field boundaries there.
        /// </summary>
        static void Is(string expected, NetworkPacket p) => Assert.Equal(expected.Replace(" ", ""), Out(p));

        /// <summary>Reads the payload whole with the packet's Deserialize, and checks that the frame of this id dispatches to T.</summary>
        T In<T>(byte id, Func<NetworkBufferReader, T> read, Action<NetworkBufferWriter> write) where T : NetworkPacket
        {
            var w = new NetworkBufferWriter(new NetworkBuffer());
            write(w);
            var reader = new NetworkBufferReader(w.Buffer);
            T packet = read(reader);
            // Requires the right PacketId and that the reader stopped exactly at the last written
            // byte, so a Deserialize that skips or over-reads any field fails here.
            Assert.Equal((id, w.Offset), (packet.PacketId, reader.Offset));

            // The same payload framed as received from the server: a 16-bit length, the id, then
            // the payload from offset 3.
            var frame = new NetworkBuffer();
            var fw = new NetworkBufferWriter(frame);
            fw.WriteUInt16((ushort)w.Offset);
            fw.WriteUInt8(id);
            Array.Copy(w.Buffer.Data, 0, frame.Data, 3, w.Offset);
            // Offset marks how much received data the buffer holds: 3 + payload length.
            frame.Offset = 3 + w.Offset;
            // Dispatch must choose the packet type for this id and return an instance of T.
            Assert.IsType<T>(Dispatch.Invoke(_manager, new object[] { frame }));
            // Offset back at 0 means the whole frame was taken out of the buffer and nothing is
            // left over.
            Assert.Equal(0, frame.Offset);
            return packet;
        }

        /// <summary>
        /// A packet without payload renders as its id and a colon alone.
        /// </summary>
        static void Empty(NetworkPacket p, byte id) => Is($"{id}:", p);

        /// <summary>
        /// An 8-byte count, then each string with its own length.
        /// </summary>
        static void Strings(NetworkBufferWriter w, params string[] items)
        {
            w.WriteUInt64((ulong)items.Length);
            foreach (string s in items) w.WriteString(s);
        }

        /// <summary>
        /// A state inside an entity is its 32-bit state id followed by that state's fields.
        /// </summary>
        static void Info(NetworkBufferWriter w, string name, ushort model) { w.WriteUInt32(InfoState.Id); w.WriteString(name); w.WriteUInt16(model); }
        static void Health(NetworkBufferWriter w, uint hp, uint max) { w.WriteUInt32(HealthState.Id); w.WriteUInt32(hp); w.WriteUInt32(max); }

        /// <summary>
        /// Renders a decoded (id, state) as "id:fields", with "?" for other state types, so whole
        /// entities compare as one string.
        /// </summary>
        static string State((uint id, EntityState state) s) => s.state switch
        {
            InfoState i => $"{s.id}:{i.Name}/{i.ModelId}",
            HealthState h => $"{s.id}:{h.Hp}/{h.MaxHp}",
            _ => $"{s.id}:?",
        };

        /// <summary>
        /// An entity renders as its network id with its states in brackets, e.g. "46[]" for one
        /// without states.
        /// </summary>
        static string Entity(EntityData e) => $"{e.EntNetId}[{string.Join(",", e.State.Select(State))}]";

        [Fact]
        public void HandshakeLoginAndDownload()
        {
            // A 16-bit protocol version, a 32-bit world version and two 64-bit cache versions,
            // each most significant byte first.
            Is("0: 0102 03040506 0708090A0B0C0D0E 1112131415161718", new HandshakePacket { ProtocolVersion = 0x0102, WorldVersion = 0x03040506, ItemCacheVersion = 0x0708090A0B0C0D0E, EnchantmentCacheVersion = 0x1112131415161718 });
            // Both fields are strings: length 3 then "a@b", length 4 then "xyz1".
            Is("1: 0000000000000003 614062 0000000000000004 78797A31", new LoginPacket { Email = "a@b", EncryptedPassword = "xyz1" });
            Empty(new LoadCompletePacket(), 2);
            // The status goes out as one byte, 01 for Completed.
            Is("63: 01", new DownloadUpdateStatusRequestPacket { Status = DownloadStatus.Completed });

            // Status byte 2 is AcceptedResourcesOk; 70000 does not fit in 16 bits, so it shows the
            // player count is read as 32-bit.
            var hs = In(0, HandshakeResponsePacket.Deserialize, w => { w.WriteUInt8(2); w.WriteUInt32(70000); w.WriteString("a2V5"); w.WriteString("news!"); });
            Assert.Equal((HandshakeResponseStatus.AcceptedResourcesOk, 70000u, "a2V5", "news!"), (hs.Status, hs.PlayerCount, hs.EncryptionKey, hs.LatestNews));
            var login = In(1, LoginResponsePacket.Deserialize, w => { w.WriteUInt8(1); w.WriteUInt64(0x0102030405060708); });
            Assert.Equal((LoginResponseStatus.AcceptedNeedsCharacterCreation, 0x0102030405060708UL), (login.Status, login.PlayerId));
            // Type byte 2 is Enchantments; 0x10000000002 needs more than 32 bits, so it shows the
            // size is read as 64-bit.
            var info = In(61, DownloadInfoPacket.Deserialize, w => { w.WriteUInt8(2); w.WriteUInt64(0x10000000002); });
            Assert.Equal((ClientDownloadType.Enchantments, 0x10000000002UL), (info.DownloadType, info.DownloadSizeBytes));
            // An 8-byte byte count, 3, then the raw bytes.
            var data = In(62, DownloadDataPacket.Deserialize, w => { w.WriteUInt64(3); w.WriteUInt8(7); w.WriteUInt8(8); w.WriteUInt8(9); });
            Assert.Equal(new byte[] { 7, 8, 9 }, data.Payload);
            // An empty packet still goes through In, which checks its id and that dispatch creates
            // it.
            In(64, DownloadDonePacket.Deserialize, _ => { });
        }

        [Fact]
        public void MovementAndChat()
        {
            // Two 32-bit IEEE 754 floats: 1.5 is 3FC00000 and -2.25 is C0100000.
            Is("4: 3FC00000 C0100000", new MoveRequestPacket { X = 1.5f, Y = -2.25f });
            // The length counts UTF-8 bytes, not characters: "hé!" has three characters, but é
            // takes two bytes (C3 A9), so the length is 4.
            Is("5: 0000000000000004 68C3A921", new ChatRequestPacket { Message = "hé!" });
            // An 8-byte target id, then the interaction as one byte, 06 for Barter.
            Is("11: 0102030405060708 06", new InteractRequestPacket { TargetEntNetId = 0x0102030405060708, interactionType = InteractionType.Barter });

            // Entity id 77, a destination count of 2, then two (x, y) float pairs.
            var move = In(4, MovePacket.Deserialize, w => { w.WriteUInt64(77); w.WriteUInt64(2); w.WriteFloat(1.5f); w.WriteFloat(-2.25f); w.WriteFloat(3f); w.WriteFloat(0.5f); });
            Assert.Equal(77UL, move.NetworkEntityId);
            Assert.Equal(new[] { (1.5f, -2.25f), (3f, 0.5f) }, move.Dests);
            Assert.Equal(78UL, In(13, HaltPacket.Deserialize, w => w.WriteUInt64(78)).NetEntId);
            In(85, MovementFailedPacket.Deserialize, _ => { });
            // Channel byte 2 is Party.
            var chat = In(5, ChatPacket.Deserialize, w => { w.WriteUInt64(12); w.WriteString("bob"); w.WriteUInt8(2); w.WriteString("hi there"); });
            Assert.Equal((12UL, "bob", ChatChannel.Party, "hi there"), (chat.PlayerId, chat.SenderUsername, chat.Channel, chat.Message));
            var speak = In(10, SpeakPacket.Deserialize, w => { w.WriteUInt64(13); w.WriteString("yo"); });
            Assert.Equal((13UL, "yo"), (speak.EntNetId, speak.Message));
        }

        [Fact]
        public void EntitiesCarryTheirStates()
        {
            // Entity 42 with a state count of 2; the expected string shows InfoState's id as 0 and
            // HealthState's as 3.
            var spawn = In(8, SpawnEntityPacket.Deserialize, w => { w.WriteUInt64(42); w.WriteUInt64(2); Info(w, "orc", 7); Health(w, 30, 50); });
            Assert.Equal("42[0:orc/7,3:30/50]", Entity(spawn.Data));
            // A state update carries one state right after the entity id, with no count.
            var state = In(27, EntityStatePacket.Deserialize, w => { w.WriteUInt64(43); Health(w, 5, 9); });
            Assert.Equal((43UL, "3:5/9"), (state.NetworkEntityId, State(state.State)));
            Assert.Equal(44UL, In(9, DespawnEntityPacket.Deserialize, w => w.WriteUInt64(44)).EntNetId);

            var world = In(29, WorldEntitiesPacket.Deserialize, w =>
            {
                // The chunk x goes out as the 32-bit pattern of -3 and reads back signed, so
                // negative chunk coordinates survive.
                w.WriteUInt32(unchecked((uint)-3)); w.WriteUInt32(5);
                w.WriteUInt64(2);
                // Two entities follow the count: 45 with one Info state, and 46 with none.
                w.WriteUInt64(45); w.WriteUInt64(1); Info(w, "tree", 300);
                w.WriteUInt64(46); w.WriteUInt64(0);
                // Removed entities: a count of 2, then ids 47 and 48.
                w.WriteUInt64(2); w.WriteUInt64(47); w.WriteUInt64(48);
                // The last byte, 1, sets IsFullSync.
                w.WriteUInt8(1);
            });
            Assert.Equal((new Vector2Int(-3, 5), true), (world.ChunkCoords, world.IsFullSync));
            Assert.Equal(new[] { "45[0:tree/300]", "46[]" }, world.Ents.Select(Entity));
            Assert.Equal(new ulong[] { 47, 48 }, world.RemovedEnts);
        }

        [Fact]
        public void Combat()
        {
            // After two entity ids and two 32-bit amounts, dodge and miss are one byte each: 1
            // reads as true, 0 as false.
            var attack = In(11, AttackPacket.Deserialize, w => { w.WriteUInt64(1); w.WriteUInt64(2); w.WriteUInt32(30); w.WriteUInt32(4); w.WriteUInt8(1); w.WriteUInt8(0); });
            Assert.Equal((1UL, 2UL, 30u, 4u, true, false), (attack.SrcEntId, attack.TargetEntId, attack.Dmg, attack.DmgBlocked, attack.DidDodge, attack.DidMiss));
            Assert.Equal(3UL, In(56, CombatStartPacket.Deserialize, w => w.WriteUInt64(3)).TgtEntNetId);
            Assert.Equal(4UL, In(57, CombatStopPacket.Deserialize, w => w.WriteUInt64(4)).TgtEntNetId);
            // Damage type byte 1 is Poison; the heal type byte 1 below is Drink, from a separate
            // enum.
            var dmg = In(91, DamagePacket.Deserialize, w => { w.WriteUInt64(5); w.WriteUInt32(600); w.WriteUInt8(1); });
            Assert.Equal((5UL, 600u, DamageType.Poison), (dmg.EntNetId, dmg.Amount, dmg.DamageType));
            var heal = In(28, HealPacket.Deserialize, w => { w.WriteUInt64(6); w.WriteUInt32(70); w.WriteUInt8(1); });
            Assert.Equal((6UL, 70u, HealType.Drink), (heal.EntNetId, heal.Amount, heal.HealType));
        }

        [Fact]
        public void Inventory()
        {
            // Item resource ids are signed 64-bit: -2 goes out as FFFFFFFFFFFFFFFE in two's
            // complement.
            Is("22: FFFFFFFFFFFFFFFE", new ItemExamineRequestPacket { ItemResId = -2 });
            // The item index as one byte, the quantity as 32 bits.
            Is("24: 03 01020304", new InventoryDropRequestPacket { ItemIndex = 3, Quantity = 0x01020304 });
            Is("25: 07", new InventoryUseRequestPacket { ItemIndex = 7 });
            Is("26: 04", new InventoryUnequipRequestPacket { EquipmentSlot = 4 });
            // Four single-byte fields in the order they are declared.
            Is("72: 01020304", new InventoryItemCombineRequestPacket { SourceItemSlot = 1, TargetItemSlotType = 2, TargetItemInventorySlot = 3, TargetItemEquipmentSlot = 4 });
            Is("86: 0506", new InventoryItemMoveRequestPacket { SourceItemSlot = 5, TargetItemSlot = 6 });
            Is("88: 09", new InventoryItemReadRequestPacket { Slot = 9 });

            var inv = In(19, InventoryPacket.Deserialize, w =>
            {
                // An 8-byte count, then items of slot byte, signed 64-bit resource id, 32-bit
                // quantity and a property string, which may be empty.
                w.WriteUInt64(2);
                w.WriteUInt8(3); w.WriteInt64(-100); w.WriteUInt32(5); w.WriteString("");
                w.WriteUInt8(4); w.WriteInt64(101); w.WriteUInt32(1); w.WriteString("Old Axe");
            });
            Assert.Equal(new[] { ((byte)3, -100L, 5u, ""), ((byte)4, 101L, 1u, "Old Axe") }, inv.Items);
            // A single item in the same layout, without a count.
            var add = In(20, InventoryAddPacket.Deserialize, w => { w.WriteUInt8(6); w.WriteInt64(102); w.WriteUInt32(7); w.WriteString("Gem"); });
            Assert.Equal(((byte)6, 102L, 7u, "Gem"), add.Item);
            var remove = In(21, InventoryRemovePacket.Deserialize, w => { w.WriteUInt8(8); w.WriteUInt32(9); });
            Assert.Equal(((byte)8, 9u), remove.Item);
            // Id 26 serves both the unequip request above and this server packet.
            Assert.Equal(3, In(26, InventoryUnequipPacket.Deserialize, w => w.WriteUInt8(3)).EquipmentSlot);
        }

        [Fact]
        public void ItemPropertyBagDeltaReadsTheSlotAndValueItsFlagsSelect()
        {
            string Delta(Action<NetworkBufferWriter> write)
            {
                var p = In(92, ItemPropertyBagDeltaPacket.Deserialize, write);
                // Joins the decoded fields with "|"; a field the packet leaves unset prints empty,
                // an unset string as "null".
                return $"{p.InventorySlot}|{p.EquipmentSlot}|{p.ValueName}|{p.U16Value}|{p.StringValue ?? "null"}|{p.I64Value}";
            }

            // The first 32-bit value picks the slot: 0 reads the byte as an equipment slot (3 is
            // Torso), 1 and 2 as an inventory slot. The second picks the value's type: 0 reads 16
            // bits, here 0x0201 = 513.
            Assert.Equal("|Torso|enchant|513|null|", Delta(w => { w.WriteUInt32(0); w.WriteUInt8(3); w.WriteString("enchant"); w.WriteUInt32(0); w.WriteUInt16(0x0201); }));
            // Value type 1 reads a string.
            Assert.Equal("12||name||Blade|", Delta(w => { w.WriteUInt32(1); w.WriteUInt8(12); w.WriteString("name"); w.WriteUInt32(1); w.WriteString("Blade"); }));
            // Value type 2 reads a signed 64-bit number.
            Assert.Equal("13||uses||null|-9", Delta(w => { w.WriteUInt32(2); w.WriteUInt8(13); w.WriteString("uses"); w.WriteUInt32(2); w.WriteInt64(-9); }));
            // Value type 3 reads no value at all; In's offset check confirms nothing after it is
            // consumed.
            Assert.Equal("14||odd||null|", Delta(w => { w.WriteUInt32(1); w.WriteUInt8(14); w.WriteString("odd"); w.WriteUInt32(3); }));
        }

        [Fact]
        public void Cooking()
        {
            Empty(new CookingCloseRequestPacket(), 31);
            // Slot type byte 1 is Ingredient, then destination slot and source bag slot, one byte
            // each.
            Is("33: 01 02 03", new CookingAddItemRequestPacket { CookingSlotType = CookingSlotType.Ingredient, DestSlot = 2, SrcBagSlot = 3 });
            Is("34: 01 05", new CookingRemoveItemRequestPacket { CookingSlotType = CookingSlotType.Ingredient, Slot = 5 });
            Is("37: 0A0B0C0D", new CookingBeginRequestPacket { CookQuantity = 0x0A0B0C0D });

            // Station id, cookware slot count, ingredient slot count, then the skill byte, 1 for
            // Mining.
            var open = In(30, CookingOpenPacket.Deserialize, w => { w.WriteUInt64(50); w.WriteUInt8(2); w.WriteUInt8(4); w.WriteUInt8(1); });
            Assert.Equal((50UL, (byte)2, (byte)4, Skill.Mining), (open.StationEntNetId, open.CookwareSlots, open.IngredientSlots, open.Skill));
            In(32, CookingClosePacket.Deserialize, _ => { });
            var add = In(35, CookingAddItemPacket.Deserialize, w => { w.WriteUInt8(1); w.WriteUInt8(7); w.WriteUInt8(2); w.WriteUInt8(3); w.WriteUInt32(400); });
            Assert.Equal((CookingSlotType.Ingredient, (byte)7, (byte)2, (byte)3, 400u), (add.CookingSlotType, add.SrcBagSlot, add.DestSlot, add.IngredientSlots, add.MaxCookQuantity));
            var remove = In(36, CookingRemoveItemPacket.Deserialize, w => { w.WriteUInt8(1); w.WriteUInt8(2); w.WriteUInt8(8); w.WriteUInt8(4); w.WriteUInt32(500); });
            Assert.Equal((CookingSlotType.Ingredient, (byte)2, (byte)8, (byte)4, 500u), (remove.CookingSlotType, remove.SrcSlot, remove.DestBagSlot, remove.IngredientSlots, remove.MaxCookQuantity));
            // A signed 64-bit output item id, a 32-bit target quantity and the cook time in
            // seconds as a float.
            var begin = In(38, CookingBeginPacket.Deserialize, w => { w.WriteInt64(-60); w.WriteUInt32(6); w.WriteFloat(2.5f); });
            Assert.Equal((-60L, 6u, 2.5f), (begin.OutputItemResId, begin.TargetQuantity, begin.CookTimeSeconds));
            // A 32-bit current quantity, then status byte 1 for Success.
            var finish = In(39, CookingFinishPacket.Deserialize, w => { w.WriteUInt32(3); w.WriteUInt8(1); });
            Assert.Equal((3u, CookingStatus.Success), (finish.CurrentQuantity, finish.Status));
        }

        [Fact]
        public void CraftingAndRituals()
        {
            Empty(new CraftingCloseRequestPacket(), 74);
            Is("76: 0102030405060708", new CraftingCraftRequestPacket { RecipeId = 0x0102030405060708 });
            Empty(new RitualCloseRequestPacket(), 81);
            // An 8-byte target, then the ritual id as a signed 64-bit value: -3 is
            // FFFFFFFFFFFFFFFD.
            Is("83: 0A0B0C0D0E0F1011 FFFFFFFFFFFFFFFD", new RitualCastRequestPacket { TargetEntNetId = 0x0A0B0C0D0E0F1011, RitualId = -3 });

            var craft = In(73, CraftingOpenPacket.Deserialize, w =>
            {
                // Station 90, skill byte 2 for Gearcrafting, then a count of 2 recipes.
                w.WriteUInt64(90); w.WriteUInt8(2); w.WriteUInt64(2);
                // A recipe is its id, the output item id, an 8-byte count and that many input item
                // ids, an 8-byte count and that many 32-bit quantities, and the required level.
                w.WriteInt64(1); w.WriteInt64(-11); w.WriteUInt64(2); w.WriteInt64(12); w.WriteInt64(13); w.WriteUInt64(2); w.WriteUInt32(4); w.WriteUInt32(5); w.WriteUInt32(20);
                // The two lists carry separate counts: this recipe has no input ids but one
                // quantity, rendered "2>14:x6@30".
                w.WriteInt64(2); w.WriteInt64(14); w.WriteUInt64(0); w.WriteUInt64(1); w.WriteUInt32(6); w.WriteUInt32(30);
            });
            Assert.Equal((90UL, Skill.Gearcrafting), (craft.StationEntNetId, craft.CraftingSkill));
            Assert.Equal(new[] { "1>-11:12,13x4,5@20", "2>14:x6@30" },
                craft.Recipes.Select(r => $"{r.Id}>{r.OutputItemResId}:{string.Join(",", r.InputItemResIds)}x{string.Join(",", r.InputItemQuantities)}@{r.ReqSkillLevel}"));
            In(75, CraftingClosePacket.Deserialize, _ => { });
            // The status is a single byte, compared here as the raw value 3.
            Assert.Equal((CraftStatus)3, In(77, CraftingCraftPacket.Deserialize, w => w.WriteUInt8(3)).Status);

            var ritual = In(80, RitualOpenPacket.Deserialize, w =>
            {
                // Station 91 and a count of 2 rituals.
                w.WriteUInt64(91); w.WriteUInt64(2);
                // A ritual is id, name, description, signed icon id, its input id and quantity
                // lists with an 8-byte count each, and the required level.
                w.WriteInt64(3); w.WriteString("Ward"); w.WriteString("Keeps"); w.WriteInt64(-15); w.WriteUInt64(1); w.WriteInt64(16); w.WriteUInt64(2); w.WriteUInt32(7); w.WriteUInt32(8); w.WriteUInt32(40);
                // An empty name and two empty lists, rendered "4 /x #17 x@50".
                w.WriteInt64(4); w.WriteString(""); w.WriteString("x"); w.WriteInt64(17); w.WriteUInt64(0); w.WriteUInt64(0); w.WriteUInt32(50);
            });
            Assert.Equal(91UL, ritual.StationEntNetId);
            Assert.Equal(new[] { "3 Ward/Keeps #-15 16x7,8@40", "4 /x #17 x@50" },
                ritual.Rituals.Select(r => $"{r.Id} {r.Name}/{r.Description} #{r.IconId} {string.Join(",", r.InputItemResIds)}x{string.Join(",", r.InputItemQuantities)}@{r.ReqSkillLevel}"));
            In(82, RitualClosePacket.Deserialize, _ => { });
            Assert.Equal(5, In(84, RitualCastPacket.Deserialize, w => w.WriteUInt8(5)).Status);
        }

        [Fact]
        public void Barter()
        {
            Is("44: 01", new BarterCloseRequestPacket { Status = BarterStatus.Accepted });
            Is("46: 02 03 01020304", new BarterMoveItemRequestPacket { BarterArea = 2, SrcSlot = 3, Quantity = 0x01020304 });

            var open = In(43, BarterOpenPacket.Deserialize, w =>
            {
                // Inventory values: count 2, each a slot byte and a 32-bit value.
                w.WriteUInt64(2); w.WriteUInt8(1); w.WriteUInt32(10); w.WriteUInt8(2); w.WriteUInt32(20);
                // Shop items: count 1, each a signed resource id and two 32-bit values.
                w.WriteUInt64(1); w.WriteInt64(-30); w.WriteUInt32(40); w.WriteUInt32(50);
                // Buy flag 0 and sell flag 1, one byte each, then the shop name.
                w.WriteUInt8(0); w.WriteUInt8(1); w.WriteString("Smithy");
            });
            Assert.Equal(new[] { ((byte)1, 10u), ((byte)2, 20u) }, open.InventoryValues);
            Assert.Equal(new[] { (-30L, 40u, 50u) }, open.ShopItems);
            Assert.Equal((false, true, "Smithy"), (open.BuysItems, open.SellsItems, open.ShopName));
            // Close status byte 1 is ErrorNotEnoughCoins.
            Assert.Equal(BarterCloseStatus.ErrorNotEnoughCoins, In(45, BarterClosePacket.Deserialize, w => w.WriteUInt8(1)).Status);
            // Two 32-bit coin offers, the source area byte (3 is ShopBarter), then a count of 2
            // moved entries, each two slot bytes and a 32-bit quantity.
            var moved = In(47, BarterMoveItemPacket.Deserialize, w => { w.WriteUInt32(60); w.WriteUInt32(70); w.WriteUInt8(3); w.WriteUInt64(2); w.WriteUInt8(4); w.WriteUInt8(5); w.WriteUInt32(6); w.WriteUInt8(7); w.WriteUInt8(8); w.WriteUInt32(9); });
            Assert.Equal((60u, 70u, BarterInventoryItemArea.ShopBarter), (moved.NewShopperCoinOffer, moved.NewShopCoinOffer, moved.SrcArea));
            Assert.Equal(new[] { ((byte)4, (byte)5, 6u), ((byte)7, (byte)8, 9u) }, moved.Moved);
        }

        [Fact]
        public void Bank()
        {
            Empty(new BankInventoryCloseRequestPacket(), 71);
            Empty(new BankInventoryDepositAllRequestPacket(), 79);
            // Source slot as one byte, quantity as 32 bits, the same shape as the withdraw request
            // below.
            Is("67: 03 01020304", new BankInventoryDepositRequestPacket { SrcInventorySlot = 3, Quantity = 0x01020304 });
            Is("69: 04 05060708", new BankInventoryWithdrawRequestPacket { SrcBankSlot = 4, Quantity = 0x05060708 });
            Is("87: 05 06", new BankInventoryItemMoveRequestPacket { SourceItemSlot = 5, TargetItemSlot = 6 });

            var open = In(65, BankInventoryOpenPacket.Deserialize, w =>
            {
                // Items in the inventory layout (slot, resource id, quantity, property string),
                // then the bank size as one byte.
                w.WriteUInt64(2);
                w.WriteUInt8(1); w.WriteInt64(-2); w.WriteUInt32(3); w.WriteString("{}");
                w.WriteUInt8(4); w.WriteInt64(5); w.WriteUInt32(6); w.WriteString("");
                w.WriteUInt8(48);
            });
            Assert.Equal(new[] { ((byte)1, -2L, 3u, "{}"), ((byte)4, 5L, 6u, "") }, open.Items);
            Assert.Equal(48, open.BankSize);
            In(66, BankInventoryClosePacket.Deserialize, _ => { });
            // A count of 2 deposit entries, each two bytes and a 32-bit quantity.
            var deposit = In(68, BankInventoryDepositPacket.Deserialize, w => { w.WriteUInt64(2); w.WriteUInt8(1); w.WriteUInt8(2); w.WriteUInt32(3); w.WriteUInt8(4); w.WriteUInt8(5); w.WriteUInt32(6); });
            Assert.Equal(new[] { ((byte)1, (byte)2, 3u), ((byte)4, (byte)5, 6u) }, deposit.Deposited);
            var withdraw = In(70, BankInventoryWithdrawPacket.Deserialize, w => { w.WriteUInt8(7); w.WriteUInt32(800); });
            Assert.Equal(((byte)7, 800u), (withdraw.SrcBankSlot, withdraw.Quantity));
        }

        [Fact]
        public void DialogAndQuests()
        {
            Is("59: 02", new DialogOptionRequestPacket { OptionIdx = 2 });
            Is("94: 0102030405060708", new QuestRequestPacket { QuestId = 0x0102030405060708 });

            // Entity id, then the lines and the response options, each as a string list.
            var dialog = In(58, DialogPacket.Deserialize, w => { w.WriteUInt64(9); Strings(w, "Hello", "Again"); Strings(w, "Bye"); });
            Assert.Equal((9UL, "Hello|Again", "Bye"), (dialog.EntNetId, string.Join("|", dialog.Lines), string.Join("|", dialog.ResponseOptions)));
            In(60, DialogEndPacket.Deserialize, _ => { });
            // A count of 2 quests, each a signed id, a title and a state byte: 2 is Completed, 1
            // is InProgress.
            var log = In(93, QuestLogPacket.Deserialize, w => { w.WriteUInt64(2); w.WriteInt64(-1); w.WriteString("Lost"); w.WriteUInt8(2); w.WriteInt64(2); w.WriteString("Found"); w.WriteUInt8(1); });
            Assert.Equal(new[] { (-1L, "Lost", QuestCompletionState.Completed), (2L, "Found", QuestCompletionState.InProgress) }, log.Quests);
            // The description string, then the journal lines as a string list.
            var quest = In(95, QuestPacket.Deserialize, w => { w.WriteString("Find it"); Strings(w, "went", "saw"); });
            Assert.Equal(("Find it", "went|saw"), (quest.Description, string.Join("|", quest.JournalLines)));
        }

        [Fact]
        public void SkillsAndStats()
        {
            // Skill byte 3 is Ritual.
            Is("40: 03", new SkillGuideOpenRequestPacket { Skill = Skill.Ritual });

            // Skill byte 2 is Gearcrafting, then the content string, the level and the experience
            // as 32-bit values.
            var guide = In(41, SkillGuideOpenPacket.Deserialize, w => { w.WriteUInt8(2); w.WriteString("Guide"); w.WriteUInt32(7); w.WriteUInt32(900); });
            Assert.Equal((Skill.Gearcrafting, "Guide", 7u, 900u), (guide.Skill, guide.Content, guide.Level, guide.Experience));
            var skills = In(17, SkillsPacket.Deserialize, w =>
            {
                w.WriteUInt64(2);
                // On the wire each entry is skill byte, level, experience and two more 32-bit
                // values: here 5, 1200, 1000 and 1500.
                w.WriteUInt8(1); w.WriteUInt32(5); w.WriteUInt32(1200); w.WriteUInt32(1000); w.WriteUInt32(1500);
                w.WriteUInt8(3); w.WriteUInt32(2); w.WriteUInt32(150); w.WriteUInt32(100); w.WriteUInt32(300);
            });
            // The tuple holds the experience before the level (as PlayerCharacter.Skills reads it).
            Assert.Equal(new[] { (Skill.Mining, 1200u, 5u, 1000u, 1500u), (Skill.Ritual, 150u, 2u, 100u, 300u) }, skills.Skills);

            var stats = In(18, StatsPacket.Deserialize, w =>
            {
                // Stats: count 2, each a stat byte and a 32-bit value; 2 is Smarts and 4 is Armor.
                w.WriteUInt64(2); w.WriteUInt8(2); w.WriteUInt32(12); w.WriteUInt8(4); w.WriteUInt32(40);
                // Base bonuses: a 32-bit base hp, then four floats.
                w.WriteUInt32(100); w.WriteFloat(0.5f); w.WriteFloat(0.25f); w.WriteFloat(0.75f); w.WriteFloat(1.5f);
                // Class bonuses: three floats, for crafting, foraging and combat experience.
                w.WriteFloat(1.25f); w.WriteFloat(2.5f); w.WriteFloat(3f);
                // Spell effects: count 1, each a signed id, name, description, a signed 64-bit
                // value, two 32-bit values and a flag byte.
                w.WriteUInt64(1); w.WriteInt64(-7); w.WriteString("Venom"); w.WriteString("Hurts"); w.WriteInt64(8); w.WriteUInt32(30); w.WriteUInt32(4); w.WriteUInt8(1);
            });
            Assert.Equal(new[] { (Stat.Smarts, 12u), (Stat.Armor, 40u) }, stats.Stats);
            StatBonuses b = stats.Bonuses;
            Assert.Equal((100u, 0.5f, 0.25f, 0.75f, 1.5f), (b.BaseHp, b.BaseHitChance, b.BaseDodgeChance, b.BaseBlockChance, b.SkillSuccessBonus));
            ClassBonuses c = stats.ClassBonuses;
            Assert.Equal((1.25f, 2.5f, 3f), (c.CraftingExpBonus, c.ForagingExpBonus, c.CombatExpBonus));
            Assert.Equal(new[] { (-7L, "Venom", "Hurts", 8L, 30u, 4u, true) }, stats.SpellEffects);

            // Entity id, skill byte and a 32-bit experience amount.
            var exp = In(15, ExpPacket.Deserialize, w => { w.WriteUInt64(20); w.WriteUInt8(3); w.WriteUInt32(45); });
            Assert.Equal((20UL, (byte)3, 45u), (exp.EntId, exp.Skill, exp.Exp));
            // Entity id, skill byte, level, and the experience at the current and the next level.
            var lvl = In(16, LvlUpPacket.Deserialize, w => { w.WriteUInt64(21); w.WriteUInt8(2); w.WriteUInt32(9); w.WriteUInt32(800); w.WriteUInt32(1100); });
            Assert.Equal((21UL, (byte)2, 9u, 800u, 1100u), (lvl.EntId, lvl.Skill, lvl.Level, lvl.ExperienceToCurrentLevel, lvl.ExperienceToNextLevel));
        }

        [Fact]
        public void CharacterCreation()
        {
            // The name string, then 17 one-byte fields in declared order: four class points, four
            // stat points and nine appearance values.
            Is("48: 0000000000000003 416E6E 0102030405060708 090A0B0C0D0E0F1011", new CharacterCreationRequestPacket
            {
                Name = "Ann", ClassArtisan = 1, ClassExplorer = 2, ClassWarrior = 3, ClassAscetic = 4,
                StatStamina = 5, StatStrength = 6, StatSmarts = 7, StatSpeed = 8,
                Hair = 9, HairColor = 10, FacialHair = 11, FacialHairColor = 12, SkinColor = 13, ShirtColor = 14, PantsColor = 15, Bulk = 16, Height = 17,
            });
            // Four class bytes; the stat request below has the same shape.
            Is("50: 01020304", new CharacterCreationClassInfoRequestPacket { ClassArtisan = 1, ClassExplorer = 2, ClassWarrior = 3, ClassAscetic = 4 });
            Is("52: 05060708", new CharacterCreationStatInfoRequestPacket { StatStamina = 5, StatStrength = 6, StatSmarts = 7, StatSpeed = 8 });

            // Status byte 5 is ErrorNameTaken.
            Assert.Equal(CharacterCreationResponseStatus.ErrorNameTaken, In(49, CharacterCreationResponsePacket.Deserialize, w => w.WriteUInt8(5)).Status);
            // Two strings: the class title and its bonus text.
            var cls = In(51, CharacterCreationClassInfoResponsePacket.Deserialize, w => { w.WriteString("Sage"); w.WriteString("+2 smarts"); });
            Assert.Equal(("Sage", "+2 smarts"), (cls.ClassTitle, cls.ClassBonuses));
            Assert.Equal("+1 hp", In(53, CharacterCreationStatInfoResponsePacket.Deserialize, w => w.WriteString("+1 hp")).StatBonuses);
        }

        [Fact]
        public void FishingAnimationEffectsAndReports()
        {
            // A single string field: length 3, then "bug".
            Is("78: 0000000000000003 627567", new BugReportRequestPacket { Message = "bug" });

            // Two entity ids, then the bobber's x and z as floats.
            var fish = In(54, FishingStartPacket.Deserialize, w => { w.WriteUInt64(1); w.WriteUInt64(2); w.WriteFloat(0.5f); w.WriteFloat(-4f); });
            Assert.Equal((1UL, 2UL, 0.5f, -4f), (fish.FishNodeEntNetId, fish.FisherEntNetId, fish.BobberPositionX, fish.BobberPositionZ));
            Assert.Equal(3UL, In(55, FishingStopPacket.Deserialize, w => w.WriteUInt64(3)).FisherEntNetId);
            // A signed effect resource id, then x and z as floats.
            var fx = In(90, SpawnEffectPacket.Deserialize, w => { w.WriteInt64(-4); w.WriteFloat(6f); w.WriteFloat(0.25f); });
            Assert.Equal((-4L, 6f, 0.25f), (fx.EffectResId, fx.PositionX, fx.PositionZ));
            // Entity id, the bool's name string and its value byte.
            var anim = In(96, AnimatorSetBoolPacket.Deserialize, w => { w.WriteUInt64(5); w.WriteString("run"); w.WriteUInt8(1); });
            Assert.Equal((5UL, "run", true), (anim.EntNetId, anim.BoolId, anim.BoolValue));
            // An empty server packet: only its id and its dispatch are checked.
            In(89, MapOpenPacket.Deserialize, _ => { });
        }
    }
}
