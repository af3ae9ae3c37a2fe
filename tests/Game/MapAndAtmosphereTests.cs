/*
 * Checks the map window, the minimap, zone music, positional and one-shot sounds, and the fog and
 * colour grading. Each test enters the world in the constructor. WalkIntoTheRootZone sends the
 * character west and waits only until x is below 96, so the zone has changed but the walk may
 * still be going. Several assertions read private fields or the engine's internal parameter
 * dictionaries through Get.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using VelteTo.Components;
using VelteTo.Managers;
using VelteTo.Network.Packets;
using Xunit;

namespace Tests.Game
{
    /// <summary>The map and the minimap, the zones' music and sounds, their fog and colour grading.</summary>
    public class MapAndAtmosphereTests : PlayerTestBase
    {
        public MapAndAtmosphereTests() => EnterWorld();

        /// <summary>Walks west out of the Harbour (chunks with x == 2) into the Root Zone.</summary>
        private void WalkIntoTheRootZone()
        {
            Do("worldclick 90 40");
            // The wait ends as soon as x drops below 96, not when the walk arrives at x 90.
            WaitFor(() => Me.position.x < 96f);
        }

        [Fact]
        public void ReadingTheMapBoardOpensTheMap()
        {
            Do("worldclick 116 40");
            WaitFor(() => UIManager.Instance.MapUI.IsOpen);
            Assert.Equal("Map", Text("MapWindow/titleText"));
            // The map window shows the full 768×768 map image built by the cache.
            Assert.Contains("MapWindow/mapImage: [image 768x768]", Show("MapWindow"));
            // M closes the map that the board opened.
            Do("key M");
            Assert.Equal("", Show("MapWindow"));
        }

        [Fact]
        public void TheMinimapShowsThePlayersChunkAndItsBlipsFollowTheEntitiesUntilTheyGo()
        {
            Transform blips = UIManager.Instance.MinimapUI.transform.Find("blipContainer");
            NetworkEntityComponent bram = World.Ents.Values.Single(e => e.Info.Name == "Bram");
            RectTransform blip = (RectTransform)blips.Cast<Transform>().Single(b => b.name.Contains("Bram"));
            Vector2 start = blip.anchoredPosition;
            // Waiting for the walk to start and then stop means the blip is compared with an
            // entity at rest.
            WaitFor(() => bram.Movement.IsMoving);
            WaitFor(() => !bram.Movement.IsMoving);
            // The blip sits at twice the entity's x and z offset from the local player. An entity
            // 10 east and 5 south of the player, for example, gives a blip at (20, -10).
            Vector3 offset = (bram.transform.position - Me.position) * 2f;
            Assert.Equal(new Vector2(offset.x, offset.z), blip.anchoredPosition);
            Assert.NotEqual(start, blip.anchoredPosition);

            // A despawn packet built in the test is enough to remove the blip.
            World.HandleDespawnEntityPacket(new DespawnEntityPacket { EntNetId = bram.NetId });
            Player.Frames(0.1f);
            Assert.DoesNotContain(blips.Cast<Transform>(), b => b.name.Contains("Bram"));

            RawImage tile = Get<RawImage>(UIManager.Instance.MinimapUI, "_mapTileImage");
            // The tile texture is the same object as the cached one for chunk (2, 0), and it
            // switches to (1, 0) after the walk west.
            Assert.Same(ResourceManager.Instance.GetMapTileTexture(new Vector2Int(2, 0)), tile.texture);
            WalkIntoTheRootZone();
            Assert.Same(ResourceManager.Instance.GetMapTileTexture(new Vector2Int(1, 0)), tile.texture);
        }

        [Fact]
        public void EnteringAnotherZoneCrossfadesToItsTrackWhoseVolumeTheOptionsSet()
        {
            AudioSource a = Get<AudioSource>(AudioManager.Instance, "_bgmSourceA"), b = Get<AudioSource>(AudioManager.Instance, "_bgmSourceB");
            WalkIntoTheRootZone();
            // Right after crossing, both sources are playing: B has the new track and A still has
            // the old one, so the crossfade is under way.
            Assert.Equal(("menu-theme", true, "harbour-theme", true), (b.clip.name, b.isPlaying, a.clip.name, a.isPlaying));
            Player.Frames(8f);
            // After 8 seconds the fade has finished: B holds at 0.6 and A has stopped.
            Assert.Equal((0.6f, false), (b.volume, a.isPlaying));

            Do("key Escape", "click optionsButton", "click musicVolumeSlider", "key LeftArrow");
            var mixer = Get<Dictionary<string, float>>(b.outputAudioMixerGroup.audioMixer, "m_Params");
            // One left step leaves the music slider at 0.65, and the mixer gets (1 − √0.65) × −80,
            // about −15.5.
            Assert.Equal((1f - Mathf.Sqrt(0.65f)) * -80f, mixer["MusicVolume"], 3);

            // Two more zone changes within the fade: B's fade-out no longer stops its new track.
            AudioManager.Instance.StartBackgroundMusic(1);
            Player.Frames(1f);
            AudioManager.Instance.StartBackgroundMusic(0);
            Player.Frames(1f);
            // B keeps the track of the last call and is still playing after the overlapping fades.
            Assert.Equal(("menu-theme", true), (b.clip.name, b.isPlaying));

            // Five seconds before its end the track fades out and starts again.
            b.time = b.clip.length - 5f;
            Player.Frames(5.5f);
            // The repeat is started on A, so the crossfade alternates between the two sources.
            Assert.Equal(("menu-theme", true), (a.clip.name, a.isPlaying));
        }

        [Fact]
        public void TheChunksSourceLoopsWhereTheMapPutsItAndAOneShotSoundGoesWhenItEnds()
        {
            AudioSource waves = Object.FindObjectsOfType<ClientAudioSourceComponent>().Single().GetComponent<AudioSource>();
            // Only one chunk audio source exists. It loops, is already playing at the map's
            // position, and is heard out to 30 units.
            Assert.Equal((new Vector3(120f, 4.5f, 24f), "0-waves", true, true, 30f), (waves.transform.position, waves.clip.name, waves.loop, waves.isPlaying, waves.maxDistance));

            // A level-up packet spawns a one-shot "AudioEvent (levelUp)" holder on the Sfx mixer
            // group.
            World.HandleLvlUpPacket(new LvlUpPacket { Skill = 0, Level = 2, ExperienceToNextLevel = 200 });
            AudioSource levelUp = GameObject.Find("AudioEvent (levelUp)").GetComponent<AudioSource>();
            Assert.Equal((true, "Sfx"), (levelUp.isPlaying, levelUp.outputAudioMixerGroup.name));
            Player.Frames(0.6f);
            // At normal pitch the holder is gone within 0.6 seconds.
            Assert.Null(GameObject.Find("AudioEvent (levelUp)"));

            // At half pitch the clip lasts twice as long, and so does its holder.
            ResourceManager.Instance.LevelUpAudioEvent.pitch = new VelteTo.Utility.RangedFloat { rangeStart = 0.5f, rangeEnd = 0.5f };
            World.HandleLvlUpPacket(new LvlUpPacket { Skill = 0, Level = 3, ExperienceToNextLevel = 300 });
            Player.Frames(0.6f);
            // The half-pitch holder is still playing after 0.6 seconds and is gone after 1.2.
            Assert.True(GameObject.Find("AudioEvent (levelUp)").GetComponent<AudioSource>().isPlaying);
            Player.Frames(0.6f);
            Assert.Null(GameObject.Find("AudioEvent (levelUp)"));
        }

        [Fact]
        public void TheFogAndColourGradingMoveTowardTheNewZonesAmbienceOverFifteenSeconds()
        {
            ParticleSystem fog = Me.GetComponentInChildren<PlayerFogControllerComponent>().GetComponent<ParticleSystem>();
            ColorGrading grading = World.PostProcessVolume.profile.settings.OfType<ColorGrading>().Single();
            // In the Harbour the fog is bluish grey and emitting, and the colour grading
            // saturation is −20.
            Assert.Equal((new Color(0.7f, 0.75f, 0.8f), true, -20f), (fog.main.startColor.color, fog.emission.enabled, grading.saturation.value));

            WalkIntoTheRootZone();
            Player.Frames(1f);
            // One second in, both values are partway along: red between 0.71 and 0.99, saturation
            // between −19 and −1. Emission switches off at once rather than fading.
            Assert.InRange(fog.main.startColor.color.r, 0.71f, 0.99f);
            Assert.InRange(grading.saturation.value, -19f, -1f);
            Assert.False(fog.emission.enabled);
            Player.Frames(15f);
            Assert.True(fog.main.startColor.color == Color.white);
            // At the end the saturation is 0 and its override is turned off, so the profile no
            // longer overrides it.
            Assert.Equal((0f, false), (grading.saturation.value, grading.saturation.overrideState));
        }
    }
}
