/*
 * Tests combat from the player's side. Some tests fight the server's rat by clicking in the world.
 * Others feed attack, damage and state packets for a spawned gull straight into the client's
 * handlers. They check the red target ring, health values and bar text, damage texts, sounds,
 * disabled colliders on death, and the rat's respawn. The byte-building helpers come from
 * WorldTests.
 */
using System.Linq;
using UnityEngine;
using VelteTo.Components;
using VelteTo.Managers;
using VelteTo.Network.Packets;
using Xunit;
using static Tests.Game.WorldTests;

namespace Tests.Game
{
    /// <summary>Fights: the server's fight with the rat, and how the client shows attacks and damage.</summary>
    public class CombatTests : PlayerTestBase
    {
        public CombatTests() => EnterWorld();

        /// <summary>
        /// This is null while no rat is spawned, such as between its death and its return.
        /// </summary>
        private static NetworkEntityComponent Rat => World.Ents.Values.SingleOrDefault(e => e.Info.Name == "Rat");
        /// <summary>Whether the red combat ring is shown.</summary>
        private static bool Ringed => Object.FindObjectsOfType<MeshFilter>().Any(m => m.name == "CombatTargetIndicator");

        [Fact]
        public void AttackingTheRatFightsItToDeathAndItComesBack()
        {
            NetworkEntityComponent rat = Rat;
            Do("worldclick 122 52");
            WaitFor(() => Ringed);
            WaitFor(() => rat.Health.IsDead);
            // The rat's health bar reads 0/5, and a damage number is on screen.
            WaitFor(() => Show("actionCanvas") is string shown && shown.Contains("/text: \"0/5\"") && shown.Contains("DamageText(Clone)"));
            Assert.All(rat.Info.RootModelObject.GetComponentsInChildren<Collider>(), c => Assert.False(c.enabled));
            WaitFor(() => !Ringed);

            // Once the rat's object is destroyed, the captured reference compares equal to null.
            // The property then finds the new rat, which is back at full health.
            WaitFor(() => rat == null);
            WaitFor(() => Rat != null);
            Assert.Equal((5u, 5u), (Rat.Health.Hp, Rat.Health.MaxHp));
        }

        [Fact]
        public void WalkingAwayOrAnotherInteractionEndsTheFight()
        {
            Do("worldclick 122 52");
            WaitFor(() => Ringed);
            // Clicking the ground away from the rat walks off and ends the fight.
            Do("worldclick 110 44");
            WaitFor(() => !Ringed);
            Assert.Null(GameObject.Find("CombatTargetIndicator"));

            Do("worldclick 122 52");
            WaitFor(() => Ringed);
            // Picking the first interaction on the rat ends the fight before any damage is dealt,
            // and the chat shows its description.
            Do("worldclick 122 52 right", "click interaction1");
            WaitFor(() => !Ringed && Show("Chat").Contains("A harbour rat."));
            Assert.Equal(5u, Rat.Health.Hp);
        }

        [Fact]
        public void AttacksAndPoisonLowerHealthWithTheirTextsAndZeroHealthIsDeath()
        {
            // Spawns a gull with net id 900 through the client's packet handler, with no server
            // involved.
            World.HandleSpawnEntityPacket(SpawnEntityPacket.Deserialize(Bytes(w => Entity(w, 900, "Gull", 100f, 40f))));
            Player.Frames(0.1f);
            // Sets the gull's health to 9 of 9, as the later 7/9 bears out.
            World.HandleEntityStatePacket(EntityStatePacket.Deserialize(Bytes(w => { w.WriteUInt64(900); w.WriteUInt32(3); w.WriteUInt32(9); w.WriteUInt32(9); })));
            NetworkEntityComponent gull = World.GetNetworkEntity(900);
            // In every attack packet below, the local player's net id is the attacker.
            ulong me = World.LocalPlayer.WorldCharacter.GetComponent<NetworkEntityComponent>().NetId;

            string DamageText()
            {
                Player.Frames(0.1f);
                // Takes the newest damage text line and strips the node name and quotes, which
                // leaves the text the player sees.
                return Show("actionCanvas").Split('\n').Last(l => l.Contains("DamageText(Clone)")).Split(": ", 2)[1].Trim('"');
            }

            string Attack(uint dmg, uint blocked, bool dodged, bool missed)
            {
                World.HandleAttackPacket(AttackPacket.Deserialize(Bytes(w =>
                {
                    w.WriteUInt64(me); w.WriteUInt64(900); w.WriteUInt32(dmg); w.WriteUInt32(blocked);
                    // Dodged and missed are each written as one byte, 1 for true and 0 for false.
                    w.WriteUInt8((byte)(dodged ? 1 : 0)); w.WriteUInt8((byte)(missed ? 1 : 0));
                })));
                return DamageText();
            }

            Assert.Equal("Dodged", Attack(0, 0, true, false));
            Assert.Equal("Missed", Attack(0, 0, false, true));
            // Blocked damage is shown beside the dealt damage and plays the block sound. Only the
            // 2 dealt lowers health, so 9 - 2 = 7.
            Assert.Equal("<b>2</b> <size=80%>(3 blocked)</size>", Attack(2, 3, false, false));
            Assert.NotNull(GameObject.Find("AudioEvent (combatBlock)"));
            Assert.Equal((7u, "7/9"), (gull.Health.Hp, Text("Healthbar(Clone)/text")));

            World.HandleDamagePacket(DamagePacket.Deserialize(Bytes(w => { w.WriteUInt64(900); w.WriteUInt32(1); w.WriteUInt8((byte)DamageType.Poison); })));
            // Poison shows its amount and lowers health from 7 to 6.
            Assert.Equal(("1", 6u), (DamageText(), gull.Health.Hp));

            World.HandleDamagePacket(DamagePacket.Deserialize(Bytes(w => { w.WriteUInt64(900); w.WriteUInt32(9); w.WriteUInt8((byte)DamageType.Poison); })));
            // A poison hit of 9 on 6 health stops at 0 instead of wrapping the unsigned value.
            Assert.Equal(("9", 0u), (DamageText(), gull.Health.Hp));

            // An attack at 0 health still shows its number. The gull is then dead, with colliders
            // off and the death sound played.
            Assert.Equal("8", Attack(8, 0, false, false));
            Assert.True(gull.Health.IsDead);
            Assert.All(gull.Info.RootModelObject.GetComponentsInChildren<Collider>(), c => Assert.False(c.enabled));
            Assert.NotNull(GameObject.Find("AudioEvent (combatDeath)"));
        }
    }
}
