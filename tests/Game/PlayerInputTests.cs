/*
 * Drives the player's mouse and keys in the world through EngineHost. It checks walking, the walk
 * marker, the camera's orbit and zoom, hover text with target rings, and the interaction menu. The
 * constructor enters the world. The helpers find entities by name, find the single walk marker
 * even while hidden, and flatten positions to x and z so ground checks ignore height. MouseOver
 * puts the pointer at a world point's screen position and runs frames so the hover handling sees
 * it.
 */
using System.Linq;
using Cinemachine;
using UnityEngine;
using VelteTo.Components;
using Xunit;

namespace Tests.Game
{
    /// <summary>The player's mouse and keys in the world: walking, the camera, hovering and interacting.</summary>
    public class PlayerInputTests : PlayerTestBase
    {
        public PlayerInputTests() => EnterWorld();

        private static NetworkEntityComponent Ent(string name) => World.Ents.Values.Single(e => e.Info.Name == name);
        /// <summary>
        /// Passing true includes inactive objects, so the marker is found while hidden; Single
        /// fails if more than one exists.
        /// </summary>
        private static GameObject WalkMarker => Object.FindObjectsOfType<PlayerMovementIndicatorComponent>(true).Single().gameObject;
        private static Vector2 Flat(Transform t) => new Vector2(t.position.x, t.position.z);

        /// <summary>
        /// Without the true flag, inactive rings are skipped, so only rings that are showing are
        /// counted.
        /// </summary>
        private static int Rings => Object.FindObjectsOfType<MeshFilter>().Count(m => m.name == "FocusTargetIndicator");

        private void MouseOver(Vector3 world)
        {
            EngineHost.SetMousePosition(Camera.main.WorldToScreenPoint(world));
            Player.Frames(0.1f);
        }

        [Fact]
        public void ClickingGroundWalksThePlayerThereAndTheMarkerHidesOnArrival()
        {
            Do("worldclick 110 52");
            // The marker appears at the clicked point, within 0.01, as soon as the click is made.
            Assert.True(WalkMarker.activeSelf);
            Assert.True((new Vector2(110f, 52f) - Flat(WalkMarker.transform)).magnitude < 0.01f);
            // Moving more than 1 away from the start at (110, 40) means IsMoving is checked in the
            // middle of the walk.
            WaitFor(() => (Flat(Me) - new Vector2(110f, 40f)).magnitude > 1f);
            Assert.True(World.LocalPlayer.WorldCharacter.Movement.IsMoving);
            WaitFor(() => !World.LocalPlayer.WorldCharacter.Movement.IsMoving);
            Assert.True((Flat(Me) - new Vector2(110f, 52f)).magnitude < 0.01f);
            // On arrival the character stands on the terrain height, to three decimals.
            Assert.Equal(World.Terrain.GetHeightAtPosition(Me.position), Me.position.y, 3);
            Assert.False(WalkMarker.activeSelf);

            Do("worldclick 120 24");
            WaitFor(() => !WalkMarker.activeSelf);
            // The chosen point is whichever of the two screen points casts a ray that hits neither
            // the Terrain nor the Entity layer. First throws if both hit something.
            Vector2 sky = new[] { new Vector2(0f, 719f), new Vector2(1279f, 719f) }.First(p => !Physics.Raycast(Camera.main.ScreenPointToRay(p), float.PositiveInfinity, LayerMask.GetMask("Terrain", "Entity")));
            EngineHost.SetMousePosition(sky);
            EngineHost.PressKey(KeyCode.Mouse0);
            Player.Frames(0.5f);
            Assert.False(WalkMarker.activeSelf);
            // Clicking the sky neither shows the marker nor moves the character from where it
            // stopped.
            Assert.True((Flat(Me) - new Vector2(110f, 52f)).magnitude < 0.01f);
        }

        [Fact]
        public void OtherPlayersWalkToo()
        {
            Transform bram = Ent("Bram").transform;
            Vector2 start = Flat(bram);
            // The other player's walk is driven from outside the test, so the wait is longer, 10
            // seconds.
            WaitFor(() => (Flat(bram) - start).magnitude > 1f, 10f);
            Assert.Equal(World.Terrain.GetHeightAtPosition(bram.position), bram.position.y, 3);
        }

        [Fact]
        public void AnInteractionHaltsAWalkAndExamineAnswersInTheChat()
        {
            Do("worldclick 90 70");
            WaitFor(() => World.LocalPlayer.WorldCharacter.Movement.IsMoving);
            // The right-click menu's interaction1 on the harbourmaster is Examine. It stops the
            // walk well short of its target and hides the marker.
            Do("worldclick 104 48 right", "click interaction1");
            WaitFor(() => Show("Chat").Contains("She keeps the harbour's books."));
            Assert.False(World.LocalPlayer.WorldCharacter.Movement.IsMoving);
            Assert.True((Flat(Me) - new Vector2(90f, 70f)).magnitude > 5f);
            Assert.False(WalkMarker.activeSelf);
        }

        [Fact]
        public void TheCameraFollowsOrbitsAndZoomsWithinItsLimits()
        {
            var orbit = Object.FindObjectOfType<CinemachineOrbitalTransposer>();
            Vector3 Offset() => Camera.main.transform.position - Me.position;
            // The camera starts 14 above the character.
            Assert.Equal(14f, Offset().y, 1);

            // Holding the right button while feeding Mouse X for ten frames orbits the camera. The
            // horizontal distance stays 16, the length of (0, −16).
            EngineHost.HoldKey(KeyCode.Mouse1, true);
            for (int i = 0; i < 10; i++)
            {
                EngineHost.SetMousePosition(new Vector2(600f + i * 10f, 500f));
                EngineHost.SetAxis("Mouse X", 1f);
                Player.Frames(PlayerHostFrame);
            }
            EngineHost.HoldKey(KeyCode.Mouse1, false);
            Assert.NotEqual(0f, orbit.m_XAxis.Value);
            Assert.Equal(new Vector2(0f, -16f).magnitude, new Vector2(Offset().x, Offset().z).magnitude, 1);

            // 40 zoom-ins are more than enough to reach the lower limit of 6.5, and the 60
            // zoom-outs below reach the upper limit of 30, so both checks test clamping.
            for (int i = 0; i < 40; i++) Do("key UpArrow");
            Player.Frames(1f);
            Assert.Equal(6.5f, Offset().y, 1);
            for (int i = 0; i < 60; i++) Do("key DownArrow");
            Player.Frames(1f);
            Assert.Equal(30f, Offset().y, 1);
        }

        private const float PlayerHostFrame = global::Player.PlayerHost.FrameSeconds;

        [Fact]
        public void HoveringAnEntityNamesItsFirstInteractionAndRingsIt()
        {
            Vector3 harbourmaster = Ent("Harbourmaster").transform.position;
            MouseOver(harbourmaster);
            // The hover text names the first interaction, "Talk to", and a ring is placed under
            // the entity within 0.01.
            Assert.Equal("<size=90%>Talk to</size> <b>Harbourmaster</b>", Text("FocusText"));
            GameObject ring = GameObject.Find("FocusTargetIndicator");
            Assert.True((new Vector2(harbourmaster.x, harbourmaster.z) - Flat(ring.transform)).magnitude < 0.01f);

            MouseOver(Ent("Coins").transform.position);
            // The coins share their spot with one other thing, so the text mentions it and two
            // rings show.
            Assert.Contains("(1 other thing here)", Text("FocusText"));
            Assert.Equal(2, Rings);

            // With the coins' menu open, hovering them again rings the fish beside them.
            Do("worldclick 112 46 right");
            MouseOver(harbourmaster);
            MouseOver(Ent("Coins").transform.position);
            // Only one ring remains after hovering the coins again.
            Assert.Equal(1, Rings);
            Do("click cancelCell");

            // A pointer over the HUD clears the focus text.
            EngineHost.PointerEnter(GameObject.Find("StatusHUD"));
            Player.Frames(0.1f);
            Assert.Equal("", Show("FocusText"));

            MouseOver(new Vector3(110f, 7.5f, 60f));
            // Empty ground clears the text and removes the ring object altogether.
            Assert.Equal("", Show("FocusText"));
            Assert.Null(GameObject.Find("FocusTargetIndicator"));
        }

        [Fact]
        public void ClickingAnEntityUsesItsFirstInteractionAndTheMenuOffersAll()
        {
            Vector3 bram = Ent("Bram").transform.position;
            // The invariant culture keeps '.' as the decimal separator whatever the machine's
            // locale.
            Do($"worldclick {bram.x.ToString(System.Globalization.CultureInfo.InvariantCulture)} {bram.z.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
            WaitFor(() => World.LocalPlayer.WorldCharacter.Movement.IsMoving);
            // Clicking an entity walks towards it without placing the ground marker.
            Assert.False(WalkMarker.activeSelf);

            Do("worldclick 98 36 right");
            // The menu lists all four entries in this order. Each entry is taken from a line
            // containing "/text:" and its first quoted value.
            Assert.Equal(new[] { "Barter", "Talk to", "Examine", "Cancel" },
                Show("InteractionMenu").Split('\n').Where(l => l.Contains("/text:")).Select(l => l.Split('"')[1]));
            Assert.Equal("Merchant", Text("InteractionMenu/entityNameText"));

            Do("click interaction2");
            WaitFor(() => Show("Chat").Contains("He sells what the boats bring."));
            // Choosing an entry closes the menu.
            Assert.Equal("", Show("InteractionMenu"));
        }
    }
}
