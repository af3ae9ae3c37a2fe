/*
 * Tests gathering against the server. Each test sets the saved character's position, and sometimes
 * its exp or gear, before entering the world with the bag open. It then clicks a spot in the world
 * and waits for the bag slots, chat lines, skill window and sounds to show the server's answer.
 * Bobber reads the fisher's private bobber object, which is null outside a cast, so tests use it
 * to tell a cast from its end. Progress joins the skill window's four value fields into one
 * string, so a single assertion covers name, level, exp and slider.
 */
using System.Collections.Generic;
using System.Linq;
using GameServer;
using UnityEngine;
using UnityEngine.UI;
using VelteTo;
using VelteTo.Components;
using VelteTo.Managers;
using VelteTo.Network;
using VelteTo.Network.Packets;
using Xunit;
using static Tests.Game.WorldTests;

namespace Tests.Game
{
    /// <summary>Fishing, mining, foraging and the chest, answered by the server, and the skills they train.</summary>
    public class GatheringTests : PlayerTestBase
    {
        /// <summary>Enters the world with Ada standing at the point, her bag open.</summary>
        private void EnterWorldAt(float x, float z)
        {
            (Ada.X, Ada.Z) = (x, z);
            // The position has to be stored before EnterWorld, because the character enters the
            // world where its saved record says.
            EnterWorld();
            // Opening the bag makes the slots that Name and Slot refer to visible.
            Do("key I");
        }

        private static GameObject Bobber(NetworkEntityComponent fisher) => Get<GameObject>(fisher.Fisher, "_bobberObject");

        [Fact]
        public void CastingWithTheRodInHandCatchesAFishAndWithoutItIsRefused()
        {
            EnterWorldAt(121.5f, 10.5f);
            // The first cast is made without the rod in the main hand, so the server refuses it in
            // the chat.
            Do("worldclick 120 16");
            WaitFor(() => Show("Chat").Contains("You need a fishing rod in your main hand to fish."));

            // After the click, slot 3 shows the bronze sword: the rod has gone to the main hand
            // and the sword has come back to the bag in its place.
            Do($"click {Slot(3)}");
            WaitFor(() => Name(3) == "Bronze sword");
            Do("worldclick 120 16");
            NetworkEntityComponent me = Me.GetComponent<NetworkEntityComponent>();
            WaitFor(() => Bobber(me) != null);
            var bobber = new Vector3(120f, 0f, 16f);
            // The bobber floats 0.1 above the terrain height at the cast point, compared to three
            // decimals.
            Assert.Equal(World.Terrain.GetHeightAtPosition(bobber, true) + 0.1f, Bobber(me).transform.position.y, 3);
            Assert.Equal((120f, 16f), (Bobber(me).transform.position.x, Bobber(me).transform.position.z));
            Assert.Equal("socket-fishing-line", Get<Transform>(me.Fisher, "_fishingLineSocket").name);
            Assert.NotNull(GameObject.Find("AudioEvent (fishingStart)"));
            // A finished catch shows both signs at once: slot 1 stacks to 3 raw fish and the
            // bobber is removed.
            WaitFor(() => Name(1) == "<b>3</b> Raw fish" && Bobber(me) == null);
        }

        [Fact]
        public void WalkingAwayStopsFishingAndAPlayerWhoArrivesSeesAnotherFish()
        {
            // Storing item 6 directly in the saved main-hand slot lets the first cast succeed
            // without an equip step.
            Ada.Equipped[ItemSlot.MainHand] = new ItemStack { Item = 6 };
            EnterWorldAt(121.5f, 10.5f);
            Do("worldclick 120 16");
            NetworkEntityComponent me = Me.GetComponent<NetworkEntityComponent>();
            WaitFor(() => Bobber(me) != null);

            ServerEntity fisher = Server.World.Entities.Single(e => e.Name == "Ada");
            // The twin copies the server fisher's character and fishing spot. It is spawned on the
            // client from its serialized bytes, as a player arriving mid-cast would be, and its
            // bobber must land at the same spot (z 16).
            var twin = new ServerEntity { NetId = 900, Name = "Twin", ModelId = 2, Character = fisher.Character, FishingSpot = fisher.FishingSpot };
            World.HandleSpawnEntityPacket(SpawnEntityPacket.Deserialize(Bytes(twin.Write)));
            Player.Frames(0.1f);
            Assert.Equal(16f, Bobber(World.GetNetworkEntity(900)).transform.position.z);

            // Walking to another point ends the cast on both sides: the client drops the bobber
            // and the server clears FishingSpot.
            Do("worldclick 116 6");
            WaitFor(() => Bobber(me) == null);
            Assert.Null(fisher.FishingSpot);
        }

        /// <summary>The skill window's skill name, level, exp and progress bar.</summary>
        private static string Progress => string.Join(" ", new[] { "skillNameText", "skillProgressUIComponent/levelText", "skillProgressUIComponent/expText", "skillProgressUIComponent/progressSlider" }
            .Select(p => Show("SkillGuideWindow/" + p).Split(": ")[1].Trim()));

        [Fact]
        public void MiningGivesOreAndExpWithALevelUpAndTheRockRests()
        {
            // 90 exp at level 1 shows a slider of 0.9. The +60 gained below brings it to 150 exp
            // at level 2 with a slider of 0.25, which the level-up checks rely on.
            Ada.Exp[Skill.Mining] = 90;
            EnterWorldAt(87f, 34f);
            Do("key K");
            WaitFor(() => Show("SkillGuideWindow/contentText").Contains("Cook raw food"));
            // The guide opens on the cooking skill, so the second cell is clicked to switch to
            // Mining.
            Do("click skillCellPrototype(Clone)[1]/button");
            WaitFor(() => Show("SkillGuideWindow/contentText").Contains("Mine ore"));
            Assert.Equal("\"Mining\" \"1\" \"90\" [slider] 0.9", Progress);

            Do("worldclick 84 34");
            MinerComponent miner = Me.GetComponent<NetworkEntityComponent>().Miner;
            // Seeing the in-progress flag set first lets the false check later show that the
            // finished mine cleared it.
            WaitFor(() => Get<MinerState>(miner, "_restoredState").IsInProgress);
            WaitFor(() => World.LocalPlayer.GetSkillExp(Skill.Mining) == 150);
            // Frames run after the exp arrives and before the progress bar's background colour and
            // the chat lines are checked.
            Player.Frames(0.3f);
            Assert.InRange(Get<Image>(Get<VelteTo.UI.SkillProgressUIComponent>(UIManager.Instance.SkillGuideUI, "_skillProgressUIComponent"), "_progressSliderBackground").color.r, 0f, 0.3f);
            Assert.Contains("+60 Mining exp", Show("Chat"));
            Assert.Contains("Your Mining skill has leveled up to 2!", Show("Chat"));
            Assert.NotNull(GameObject.Find("AudioEvent (levelUp)"));
            Assert.Equal(("Copper ore", "2", "\"Mining\" \"2\" \"150\" [slider] 0.25"), (Name(5), Text("skillCellPrototype(Clone)[1]/levelText"), Progress));
            Assert.False(Get<MinerState>(miner, "_restoredState").IsInProgress);

            // A second click on the same rock is refused while its ore comes back.
            Do("worldclick 84 34");
            WaitFor(() => Show("Chat").Contains("The copper rock is bare; its ore comes back soon."));
        }

        [Fact]
        public void TheChestOpensAndGivesItsContentsOnceAndTheBushGivesBerries()
        {
            EnterWorldAt(127f, 56f);
            Do("worldclick 130 56");
            // The coins and the shield come from one chest open, so both slots are awaited
            // together.
            WaitFor(() => Name(0) == "<b>45</b> Coins" && Name(5) == "Wooden shield");
            Animator lid = World.Ents.Values.Single(e => e.Info.Name == "Chest").Info.RootModelObject.GetComponentInChildren<Animator>();
            // Animator parameters are read from its private m_Params dictionary, keyed by the hash
            // of "IsOpen".
            Assert.Equal(true, Get<Dictionary<int, object>>(lid, "m_Params")[Animator.StringToHash("IsOpen")]);
            // A second open of the same chest gives nothing and says so in the chat.
            Do("worldclick 130 56");
            WaitFor(() => Show("Chat").Contains("The chest is empty."));

            // The bush fills the next free slot, 6, with 3 berries.
            Do("worldclick 94 52");
            WaitFor(() => Name(6) == "<b>3</b> Berries");
        }
    }
}
