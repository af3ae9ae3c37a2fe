/*
 * Checks what the client builds on entering the world, the cleanliness of a second login after
 * logout, and how the world manager handles entity packets. Packets are built byte by byte with a
 * writer over a fresh buffer and handed to the world manager's handlers directly, without going
 * through the server. The entity count after login (18) is the baseline the packet tests compare
 * against.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VelteTo.Components;
using VelteTo.Managers;
using VelteTo.Network;
using VelteTo.Network.Packets;
using Xunit;

namespace Tests.Game
{
    public class WorldTests : PlayerTestBase
    {
        public WorldTests() => EnterWorld();

        /// <summary>
        /// Writes into a fresh buffer and returns a reader positioned over those same bytes, so the
        /// packet types' own Deserialize can be driven directly.
        /// </summary>
        internal static NetworkBufferReader Bytes(Action<NetworkBufferWriter> write)
        {
            var buffer = new NetworkBuffer();
            write(new NetworkBufferWriter(buffer));
            return new NetworkBufferReader(buffer);
        }

        /// <summary>An entity with a name and a position (its Info and Transform states).</summary>
        internal static void Entity(NetworkBufferWriter w, ulong id, string name, float x, float z)
        {
            w.WriteUInt64(id);
            // Two states follow: state 0 carries the name and state 1 the position.
            w.WriteUInt64(2);
            w.WriteUInt32(0); w.WriteString(name); w.WriteUInt16(0);
            // The x and z given are written first; the remaining six floats are written as three
            // zeros and three ones.
            w.WriteUInt32(1); w.WriteFloat(x); w.WriteFloat(z); for (int i = 0; i < 3; i++) w.WriteFloat(0f); for (int i = 0; i < 3; i++) w.WriteFloat(1f);
        }

        /// <summary>
        /// Each listed entity is placed at (100, 40); the ids in removed and the full flag follow
        /// the entity list.
        /// </summary>
        private static WorldEntitiesPacket Sync(bool full, ulong[] removed, params (ulong id, string name)[] ents) => WorldEntitiesPacket.Deserialize(Bytes(w =>
        {
            w.WriteUInt32(2); w.WriteUInt32(0);
            w.WriteUInt64((ulong)ents.Length);
            foreach ((ulong id, string name) in ents) Entity(w, id, name, 100f, 40f);
            w.WriteUInt64((ulong)removed.Length);
            foreach (ulong id in removed) w.WriteUInt64(id);
            w.WriteUInt8((byte)(full ? 1 : 0));
        }));

        [Fact]
        public void EnteringTheWorldBuildsTheTerrainAndPlacesTheEntitiesAndThePlayer()
        {
            Assert.Equal(new Vector2Int(2, 0), World.Terrain.VisibleRegionChunkCoords);
            // Nine active chunks around the visible region's chunk.
            Assert.Equal(9, World.Terrain.GetActiveChunks().Count);
            Assert.Equal(18, World.Ents.Count);
            // Each entity's height is the terrain height at its spot; the second argument is true
            // for entities without movement.
            Assert.All(World.Ents.Values, e => Assert.Equal(World.Terrain.GetHeightAtPosition(e.transform.position, e.Movement == null), e.transform.position.y, 3));
            Assert.Equal(18, UIManager.Instance.MinimapUI.transform.Find("blipContainer").childCount);
            string bram = World.Ents.Values.Single(e => e.Info.Name == "Bram").name;
            Assert.Contains($"{bram}/EntityNameText(Clone): \"Bram\"", Show(bram));

            Assert.Equal(("Ada", "Ada", "20 / 20"), (World.LocalPlayer.WorldCharacter.Name, Text("StatusHUD/nameText"), Text("StatusHUD/healthText")));
            // The other player key besides the local one is 2001.
            Assert.Equal(2001UL, World.Players.Keys.Single(k => k != 1001));
            Do("key I");
            Assert.Contains("\"<b>25</b> Coins\"", Show("InventoryWindow"));
            Do("key C");
            Assert.Equal("Ada", Text("CharacterWindow/titleText"));

            AudioSource music = Get<AudioSource>(AudioManager.Instance, "_bgmSourceA");
            Assert.Equal(("harbour-theme", true), (music.clip.name, music.isPlaying));
        }

        /// <summary>The event listeners of the objects alive.</summary>
        private static int Listeners => Get<Dictionary<Type, Dictionary<Guid, EventManager.GameEventDelegate>>>(EventManager.Instance, "_events").Values.Sum(l => l.Count);

        [Fact]
        public void ASecondLoginAfterALogoutEntersCleanlyAgain()
        {
            int listeners = Listeners;
            Do("key Escape", "click logOutButton");
            WaitFor(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "MainMenu" && Shown("connectButton"));
            // Waiting for the server to drop Ada's entity keeps the new login from meeting the old
            // session.
            WaitFor(() => !Server.World.Entities.Any(e => e.Name == "Ada"));

            // The quest log opened before the server's quests arrive lists them when opened again.
            Connect();
            LogIn("ada@example.com", "lighthouse");
            WaitFor(() => World?.LocalPlayer != null);
            // The quest log is opened before the bag arrives, so it is shown before the server's
            // quests come in.
            Do("key Q");
            Assert.True(UIManager.Instance.QuestLogUI.IsOpen);
            WaitFor(() => UIManager.Instance.InventoryUI.Items.Count == Ada.Inventory.Count);
            // Closing and opening again makes the log list what arrived meanwhile.
            Do("key Q", "key Q");
            Assert.Contains("A Helping Hand", Show("QuestLogWindow"));

            // After relogging there must be one world manager and no duplicate entities or
            // players.
            Assert.Equal((18, 1, 2), (World.Ents.Count, UnityEngine.Object.FindObjectsOfType<WorldManager>().Length, World.Players.Count));
            Assert.Single(UnityEngine.Object.FindObjectsOfType<PlayerInputComponent>());
            Assert.Equal(5, UIManager.Instance.InventoryUI.Items.Count);
            Assert.Equal(listeners, Listeners);
        }

        [Fact]
        public void EntitiesAreSpawnedUpdatedAndDespawned()
        {
            World.HandleSpawnEntityPacket(SpawnEntityPacket.Deserialize(Bytes(w => Entity(w, 900, "Gull", 100f, 40f))));
            NetworkEntityComponent gull = World.GetNetworkEntity(900);
            Assert.Equal(("NetworkEntity 900 Gull", World.Terrain.GetHeightAtPosition(gull.transform.position, true)), (gull.name, gull.transform.position.y));

            // A spawn for an id already present moves that same object instead of making a second
            // one.
            World.HandleSpawnEntityPacket(SpawnEntityPacket.Deserialize(Bytes(w => Entity(w, 900, "Gull", 104f, 41f))));
            Assert.Equal((104f, "NetworkEntity 900 Gull"), (gull.transform.position.x, gull.name));

            World.HandleEntityStatePacket(EntityStatePacket.Deserialize(Bytes(w => { w.WriteUInt64(900); w.WriteUInt32(3); w.WriteUInt32(4); w.WriteUInt32(9); })));
            // The state packet's last two values become Hp 4 and MaxHp 9.
            Assert.Equal((4u, 9u), (gull.Health.Hp, gull.Health.MaxHp));

            // A state and a despawn for an unknown id are ignored without throwing.
            World.HandleEntityStatePacket(EntityStatePacket.Deserialize(Bytes(w => { w.WriteUInt64(12345); w.WriteUInt32(3); w.WriteUInt32(4); w.WriteUInt32(9); })));
            World.HandleDespawnEntityPacket(DespawnEntityPacket.Deserialize(Bytes(w => w.WriteUInt64(12345))));
            World.HandleDespawnEntityPacket(DespawnEntityPacket.Deserialize(Bytes(w => w.WriteUInt64(900))));
            // Unity destroys objects at the end of a frame, so a frame must pass before the
            // destroyed gull compares equal to null.
            Player.Frames(0.1f);
            Assert.Equal((false, true), (World.Ents.ContainsKey(900), gull == null));
            Assert.Equal(18, World.Ents.Count);
        }

        [Fact]
        public void AFullSyncRemovesTheListedEntitiesOrAllWhenNoneAreListed()
        {
            // A sync without the full flag only adds, taking 18 to 19.
            World.HandleWorldEntitiesPacket(Sync(false, Array.Empty<ulong>(), (901, "Crab")));
            Assert.Equal(19, World.Ents.Count);

            // A full sync listing ids removes those (the Crab and entity 101) and adds the Heron:
            // 19 − 2 + 1 = 18.
            World.HandleWorldEntitiesPacket(Sync(true, new ulong[] { 901, 101 }, (902, "Heron")));
            WaitFor(() => World.Ents.ContainsKey(902));
            Assert.Equal((18, false, false), (World.Ents.Count, World.Ents.ContainsKey(901), World.Ents.ContainsKey(101)));

            World.HandleWorldEntitiesPacket(Sync(false, Array.Empty<ulong>()));
            // A full sync listing no ids clears every entity before adding, so only the Seal
            // stays.
            World.HandleWorldEntitiesPacket(Sync(true, Array.Empty<ulong>(), (903, "Seal")));
            WaitFor(() => World.Ents.ContainsKey(903));
            Assert.Equal(new ulong[] { 903 }, World.Ents.Keys);
        }
    }
}
