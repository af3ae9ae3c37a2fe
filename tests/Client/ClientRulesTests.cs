using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using VelteTo;
using VelteTo.Components;
using VelteTo.Events;
using VelteTo.Managers;
using VelteTo.Network;
using VelteTo.Network.Packets;
using VelteTo.Resources;
using VelteTo.UI;
using VelteTo.Utility;
using Xunit;

namespace Tests.Client
{
    public class ClientRulesTests : IDisposable
    {
        public ClientRulesTests() => EngineHost.Reset();
        public void Dispose() => EngineHost.Reset();

        /// <summary>
        /// Writes through a fresh writer, then hands back a reader over the same buffer, so
        /// decoding starts at the first byte written.
        /// </summary>
        private static NetworkBufferReader Bytes(Action<NetworkBufferWriter> write)
        {
            var buffer = new NetworkBuffer();
            write(new NetworkBufferWriter(buffer));
            return new NetworkBufferReader(buffer);
        }

        /// <summary>
        /// One item, id 7, in a cache of version 4: head armor that is equippable and hides hair;
        /// the round-trip test below reads these fields back.
        /// </summary>
        private static ItemCache Items() => new ItemCache(4, new Dictionary<long, ItemResource>
        {
            [7] = new ItemResource(7, "iron_helm", "Iron helm", "Iron helms", ItemType.Armor, 3, 4, 25, true, -1,
                new ItemResource.ItemAttributes { Armor = 2, EquipmentSlot = ItemSlot.Head, HideHair = true }),
        });

        [Fact]
        public void EntityStatesAreDecodedByTheirType()
        {
            // The equipment state below names its item only by id 7, so the cache must be loaded
            // before decoding for the helm to resolve to "Iron helm".
            ResourceManager.Instance.LoadItemDataFromBytes(Serialized(Items()));
            NetworkBufferReader reader = Bytes(w =>
            {
                // Movement state, type 2: an 8-byte count of destinations (2), two (x, y) float
                // pairs, a moving flag byte and the speed. All states share one buffer, so a
                // decoder that reads a byte too many or too few breaks every state after it.
                w.WriteUInt32(2); w.WriteUInt64(2); w.WriteFloat(1f); w.WriteFloat(2f); w.WriteFloat(4f); w.WriteFloat(5f); w.WriteUInt8(1); w.WriteFloat(3.5f);
                // Interactable state, type 5: an 8-byte count, then one byte per interaction.
                w.WriteUInt32(5); w.WriteUInt64(2); w.WriteUInt8((byte)InteractionType.TalkTo); w.WriteUInt8((byte)InteractionType.Barter);
                // Equipment state, type 7: nine one-byte appearance fields; the assertions take
                // the 1st as Hair, the 3rd as HairColor, the 8th as Bulk and the 9th as Height.
                w.WriteUInt32(7); for (byte b = 1; b <= 9; b++) w.WriteUInt8(b);
                // One equipped entry: slot byte, item id, 32-bit quantity and a property string; a
                // string of one space leaves durability and enchantment_id at -1, as asserted
                // below.
                w.WriteUInt64(1); w.WriteUInt8((byte)ItemSlot.Head); w.WriteInt64(7); w.WriteUInt32(1); w.WriteString(" ");
                // Class state, type 10: the title, then one byte each for artisan, explorer,
                // warrior and ascetic.
                w.WriteUInt32(10); w.WriteString("Wanderer"); w.WriteUInt8(1); w.WriteUInt8(2); w.WriteUInt8(3); w.WriteUInt8(2);
                // Animator state, type 13: controller id, an 8-byte count of bools, and each bool
                // as a name string plus a value byte.
                w.WriteUInt32(13); w.WriteInt64(1); w.WriteUInt64(1); w.WriteString("IsOpen"); w.WriteUInt8(1);
            });

            var movement = (MovementState)EntityState.Deserialize(reader).state;
            Assert.Equal(new[] { (1f, 2f), (4f, 5f) }, movement.Destinations);
            Assert.Equal((true, 3.5f), (movement.IsMoving, movement.MoveSpeedPerSecond));
            Assert.Equal(new[] { InteractionType.TalkTo, InteractionType.Barter }, ((InteractableState)EntityState.Deserialize(reader).state).Interactions);
            (uint type, EntityState state) = EntityState.Deserialize(reader);
            var equipment = (EquipmentState)state;
            Assert.Equal((7u, 1, 3, 8, 9), (type, equipment.Hair, equipment.HairColor, equipment.Bulk, equipment.Height));
            InventoryItem helm = equipment.Equipped[ItemSlot.Head];
            Assert.Equal(("Iron helm", -1, -1L), (helm.Resource.Name, helm.PropertyBag.durability, helm.PropertyBag.enchantment_id));
            ClassStats stats = ((ClassState)EntityState.Deserialize(reader).state).ClassStats;
            Assert.Equal(("Wanderer", 1, 2, 3, 2), (stats.ClassTitle, stats.ClassArtisan, stats.ClassExplorer, stats.ClassWarrior, stats.ClassAscetic));
            var animator = (AnimatorState)EntityState.Deserialize(reader).state;
            Assert.Equal((1L, "IsOpen", true), (animator.AnimationControllerId, animator.Bools[0].id, animator.Bools[0].val));
        }

        [Fact]
        public void AnUnknownStateTypeDecodesToNothing()
        {
            NetworkBufferReader reader = Bytes(w => { w.WriteUInt32(14); w.WriteUInt32(3); });
            // Type 14 has no decoder, so the result is (0, null).
            Assert.Equal((0u, (EntityState)null), EntityState.Deserialize(reader));
            // Offset 4 shows only the type id was read; the 32-bit value after it stays in the
            // buffer.
            Assert.Equal(4, reader.Offset);
        }

        [Fact]
        public void NetworkManagerFramesWhatItSendsAndSplitsWhatItReceives()
        {
            // Port 0 lets the operating system choose a free port, which is read back from
            // LocalEndpoint when connecting.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            NetworkManager network = NetworkManager.Instance;
            network.Initialize();
            // Loaded before connecting, so the handshake carries the same cache versions the
            // expected frame reads from ResourceManager.
            ResourceManager.Instance.LoadItemDataFromBytes(Serialized(Items()));
            var chats = new List<string>();
            // Packet id 5 is chat; the listener collects each dispatched message so the test can
            // count what arrived.
            var handler = new PacketHandlerEvent();
            handler.AddListener(p => chats.Add(((ChatPacket)p).Message));
            NetworkManager.RegisterPacketHandler(5, handler);
            string error = null;
            try
            {
                // Failures come back through the third argument; the test waits on it after the
                // server closes.
                network.Connect($"localhost:{((IPEndPoint)listener.LocalEndpoint).Port}", null, e => error = e);
                using TcpClient server = listener.AcceptTcpClient();
                NetworkStream stream = server.GetStream();
                // Ticks at most 50 times (20 ms of engine time plus a 10 ms sleep each) until 25
                // bytes wait: a 3-byte frame header plus 22 bytes of payload (2 + 4 + 8 + 8).
                for (int i = 0; i < 50 && server.Available < 25; i++) Tick();

                var handshake = new byte[25];
                Assert.Equal(25, stream.Read(handshake, 0, 25));
                ResourceManager resources = ResourceManager.Instance;
                // Protocol version 12, then each resource version, or 0 where that resource is not
                // loaded.
                Assert.Equal(Frame(0, w => { w.WriteUInt16(12); w.WriteUInt32(resources.WorldData?.Version ?? 0); w.WriteUInt64(resources.ItemCache?.Version ?? 0); w.WriteUInt64(resources.EnchantmentCache?.Version ?? 0); }), handshake);

                // A server chat frame in ChatPacket's layout: player id, sender name, channel byte
                // and message.
                byte[] Chat(string text) => Frame(5, w => { w.WriteUInt64(0); w.WriteString("sys"); w.WriteUInt8((byte)ChatChannel.System); w.WriteString(text); });
                // Two whole frames in one write, which the client must split by their length
                // headers.
                byte[] two = Chat("first").Concat(Chat("second")).ToArray();
                stream.Write(two);
                byte[] third = Chat("third");
                // Only 4 bytes of the third frame: its 3-byte header and one payload byte, too few
                // to decode.
                stream.Write(third, 0, 4);
                for (int i = 0; i < 50 && chats.Count < 2; i++) Tick();
                // One more tick after the two messages shows the partial frame is held back, not
                // dispatched.
                Tick();
                Assert.Equal(new[] { "first", "second" }, chats);
                // The rest of the third frame; it decodes only together with the 4 bytes kept from
                // the earlier write.
                stream.Write(third, 4, third.Length - 4);
                for (int i = 0; i < 50 && chats.Count < 3; i++) Tick();
                Assert.Equal(new[] { "first", "second", "third" }, chats);

                // Closing the server's end must reach the client as an error and leave it not
                // connected.
                server.Close();
                for (int i = 0; i < 50 && error == null; i++) Tick();
                Assert.Equal((ConnectionState.NotConnected, false), (network.State, network.IsConnected));
            }
            finally
            {
                // Handler registration is static on NetworkManager, so it is undone in finally
                // even when an assertion fails.
                NetworkManager.DeregisterPacketHandler(5, handler);
                listener.Stop();
            }
        }

        private static void Tick()
        {
            // One 20 ms engine frame, then a 10 ms sleep so the socket has real time to move data
            // between frames.
            EngineHost.Tick(0.02f);
            System.Threading.Thread.Sleep(10);
        }

        private static byte[] Frame(byte id, Action<NetworkBufferWriter> write)
        {
            var buffer = new NetworkBuffer();
            var writer = new NetworkBufferWriter(buffer);
            write(writer);
            // A 16-bit length with the high byte first, the packet id, then only the first Offset
            // bytes of the buffer, which can be longer than what was written. A 22-byte payload
            // gives the header 0x00, 0x16, id.
            return new[] { (byte)(writer.Offset >> 8), (byte)writer.Offset, id }.Concat(buffer.Data.Take(writer.Offset)).ToArray();
        }

        private static byte[] Serialized(ItemCache cache)
        {
            // The byte form that both LoadItemDataFromBytes and ItemCache.Deserialize take.
            cache.Serialize(out List<byte> bytes);
            return bytes.ToArray();
        }

        [Fact]
        public void EventListenersGetTheirEventTypeUntilRemoved()
        {
            EventManager events = EventManager.Instance;
            var got = new List<string>();
            // Adding returns an id, which removal uses together with the event type.
            Guid first = events.AddEventListener<ChatMessageEvent>(e => got.Add("first " + e.Message));
            events.AddEventListener<ChatMessageEvent>(e => got.Add("second " + e.Message));
            events.AddEventListener<DownloadDoneEvent>(e => got.Add("download"));

            events.TriggerEvent(new ChatMessageEvent { Message = "a" });
            events.RemoveEventListener<ChatMessageEvent>(first);
            // Removing the same id a second time changes nothing.
            events.RemoveEventListener<ChatMessageEvent>(first);
            events.TriggerEvent(new ChatMessageEvent { Message = "b" });
            // No listener has LoggedInEvent's type, and the DownloadDoneEvent listener hears no
            // other type, so neither adds an entry.
            events.TriggerEvent(new LoggedInEvent());

            Assert.Equal(new[] { "first a", "second a", "second b" }, got);

            // A listener added while the event is dispatched hears the next one.
            events.AddEventListener<DisconnectedEvent>(e =>
            {
                // The "adds" guard makes the first dispatch add one listener, which is not called
                // until the next dispatch; then the original runs first, giving "adds", "adds",
                // "added".
                if (!got.Contains("adds")) events.AddEventListener<DisconnectedEvent>(_ => got.Add("added"));
                got.Add("adds");
            });
            events.TriggerEvent(new DisconnectedEvent());
            events.TriggerEvent(new DisconnectedEvent());
            // Skip(3) drops the three entries from the first half of the test.
            Assert.Equal(new[] { "adds", "adds", "added" }, got.Skip(3));
        }

        [Fact]
        public void EquipmentIsWornByABodyWithoutAHairSocket()
        {
            VelteTo.Main.ProjectStart.Install();
            ResourceManager.Instance.Resources.Initialize();
            ResourceManager.Instance.LoadItemDataFromBytes(Serialized(Items()));
            var model = new GameObject("model");
            // The model has a skeleton child and a head socket only; no socket for hair exists
            // although the state below sets Hair and FacialHair.
            new GameObject("skeleton").transform.SetParent(model.transform, false);
            Transform head = new GameObject("socket-head").transform;
            head.SetParent(model.transform, false);
            var equipment = model.AddComponent<EquipmentComponent>();
            equipment.InitWithoutEntity();
            var helm = new InventoryItem { Resource = ResourceManager.Instance.GetItem(7), Quantity = 1, PropertyBag = new ItemPropertyBag() };
            equipment.RestoreState(new EquipmentState { Hair = 1, FacialHair = 1, Equipped = new Dictionary<ItemSlot, InventoryItem> { [ItemSlot.Head] = helm } });
            // One child under the head socket shows the helm was attached despite the hair that
            // has no socket.
            Assert.Equal(1, head.childCount);
        }

        [Fact]
        public void ItemAndEnchantmentCachesRoundTripAndAnswerUnknownIds()
        {
            // The cache read back keeps its version, 4, and every field of item 7 asserted below.
            ItemCache items = ItemCache.Deserialize(Serialized(Items()));
            ItemResource helm = items.GetItem(7);
            Assert.Equal((4UL, "iron_helm", ItemType.Armor, (ushort)4, 25u, true, ItemSlot.Head, true),
                (items.Version, helm.ResourceName, helm.ItemType, helm.DroppedModelId, helm.Value, helm.IsEquippable, helm.Attributes.EquipmentSlot, helm.Attributes.HideHair));
            // An unknown item id yields a placeholder named "Unknown", while an unknown
            // enchantment id below yields null.
            Assert.Equal(("Unknown", ItemType.Placeholder), (items.GetItem(99).Name, items.GetItem(99).ItemType));

            new EnchantmentCache(3, new Dictionary<long, EnchantmentResource> { [5] = new EnchantmentResource(5, "Frost", 12) }).Serialize(out List<byte> bytes);
            EnchantmentCache enchantments = EnchantmentCache.Deserialize(bytes.ToArray());
            Assert.Equal((3UL, "Frost", 12L), (enchantments.Version, enchantments.GetEnchantment(5).Name, enchantments.GetEnchantment(5).EffectId));
            Assert.Null(enchantments.GetEnchantment(6));
        }

        [Fact]
        public void PasswordsAreEncryptedWithTheServersPublicKey()
        {
            using RSA rsa = RSA.Create(2048);
            // ToXmlString(false) exports only the public key, so the helper can encrypt but only
            // the test's key pair decrypts.
            string encrypted = new EncryptionHelper(rsa.ToXmlString(false)).Encrypt("pässword");
            // The result is Base64 of RSA ciphertext with PKCS#1 v1.5 padding over UTF-8 bytes;
            // the "ä" checks that non-ASCII text survives.
            Assert.Equal("pässword", Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(encrypted), RSAEncryptionPadding.Pkcs1)));
        }
    }
}
