/*
 * The objects that several scenes hold alike: the managers that stay from scene to scene, the
 * main camera, the event system and the options window.
 */
using Galrevia.World;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VelteTo.Components;
using VelteTo.Managers;
using VelteTo.UI;
using static VelteTo.Main.SceneBuilding;

namespace VelteTo.Main
{
    /// <summary>
    /// Builds the objects that more than one scene creates in the same way, each as a new root
    /// object that holds its manager or widget. Every method sets the serialized fields it needs
    /// with Set before calling Fill, because Fill keeps any field that already holds a live object
    /// and only gives the empty ones a child named after the field. WorldManager puts the terrain,
    /// entities, water plane and both renderers under the world object before handing them to it.
    /// OptionsWindow fills the window first, then adds dropdown choices and slider ranges by
    /// reading its private fields through reflection.
    /// </summary>
    internal static class Shared
    {
        internal static SceneManager SceneManager()
        {
            var sceneManager = NewObject("SceneManager").AddComponent<SceneManager>();
            Canvas fader = NewUI("SceneLoadFader", sceneManager.transform).AddComponent<Canvas>();
            // The fader's Canvas and the CanvasGroup the manager receives sit on the same child
            // object.
            return Set(sceneManager, ("_sceneLoadFader", fader.gameObject.AddComponent<CanvasGroup>()));
        }

        internal static AudioManager AudioManager()
        {
            var audio = NewObject("AudioManager").AddComponent<AudioManager>();
            // The mixer groups are set before Fill so that Fill leaves these fields as they are.
            Set(audio, ("_sfxAudioMixerGroup", Assets.SfxGroup), ("_musicAudioMixerGroup", Assets.MusicGroup), ("_mainAudioMixerGroup", Assets.MainGroup));
            Fill(audio);
            // Every AudioSource under the manager is routed to the music group, including any that
            // Fill has just added.
            foreach (AudioSource music in audio.GetComponentsInChildren<AudioSource>()) music.outputAudioMixerGroup = Assets.MusicGroup;
            return audio;
        }

        internal static Camera MainCamera()
        {
            GameObject go = NewObject("Main Camera");
            go.tag = "MainCamera";
            go.transform.position = new Vector3(72f, 30f, 20f);
            go.transform.eulerAngles = new Vector3(35f, 0f, 0f);
            go.AddComponent<AudioListener>();
            return go.AddComponent<Camera>();
        }

        internal static EventSystem EventSystem() => NewObject("EventSystem").AddComponent<EventSystem>();

        /// <summary>The world manager with its terrain (materials, water plane, entities), its renderers and its sounds.</summary>
        internal static WorldManager WorldManager(params (string field, object value)[] values)
        {
            var world = Set(NewObject("WorldManager").AddComponent<WorldManager>(), values);
            var terrain = NewObject("Terrain", world.transform).AddComponent<TerrainComponent>();
            var entities = NewObject("Entities", world.transform).AddComponent<EntitiesComponent>();
            GameObject water = GameObject.CreatePrimitive(PrimitiveType.Plane);
            water.name = "Water";
            water.layer = LayerMask.NameToLayer("Water");
            water.transform.SetParent(world.transform, false);
            // Unity's plane primitive is 10 by 10 units, so a scale of 100 gives a 1000 by 1000
            // water surface.
            water.transform.localScale = new Vector3(100f, 1f, 100f);
            Set(terrain, ("_entities", entities), ("_waterPlane", water),
                ("_surfaceMaterial", new Material(Shader.Find("Terrain/Surface")) { mainTexture = Assets.TerrainSheet }),
                ("_sideMaterial", new Material(Shader.Find("Terrain/Side")) { mainTexture = Assets.TerrainSideSheet }));

            var mapTiles = NewObject("MapTileRenderer", world.transform).AddComponent<MapTileRendererComponent>();
            Fill(mapTiles);
            // Fill has just given the renderer its camera field as a child, and
            // GetComponentInChildren returns the first camera it finds.
            Camera mapCamera = mapTiles.GetComponentInChildren<Camera>();
            mapCamera.orthographic = true;
            // The camera is placed 200 units above the renderer and pitched 90 degrees so it looks
            // straight down.
            mapCamera.transform.localPosition = new Vector3(0f, 200f, 0f);
            mapCamera.transform.localEulerAngles = new Vector3(90f, 0f, 0f);

            var icons = NewObject("ItemIconRenderer", world.transform).AddComponent<ItemIconRendererComponent>();
            icons.transform.position = new Vector3(0f, -500f, 0f);
            // The texture is square, with ItemIconImageWidth used for both sides and a 24-bit
            // depth buffer.
            Set(icons, ("_renderTexture", new RenderTexture(ItemIconRendererComponent.ItemIconImageWidth, ItemIconRendererComponent.ItemIconImageWidth, 24)));
            Fill(icons);

            Set(world, ("_terrain", terrain), ("_mapTileRenderer", mapTiles), ("_itemIconRenderer", icons));
            // Each name becomes a field name, for example "combatMiss" becomes
            // "_combatMissAudioEvent".
            foreach (string sound in new[] { "eat", "combatAttack", "combatBadAttack", "combatBlock", "combatMiss", "combatDeath" })
                EngineHost.SetField(world, "_" + sound + "AudioEvent", Assets.Sound(sound));
            // Fill runs last, so the terrain, renderers and sounds set above are kept.
            return Fill(world);
        }

        /// <summary>The options window, with the choices its dropdowns and sliders offer.</summary>
        internal static OptionsWindowUIComponent OptionsWindow(Transform canvas)
        {
            var options = NewUI("OptionsWindow", canvas).AddComponent<OptionsWindowUIComponent>();
            // The two toggles become children of the main menu options panel instead of the
            // window.
            Fill(options, ("_mainMenuOptionsPanel", new[] { "_rememberUsernameToggle", "_rememberServerAddressToggle" }));
            void Choices(string field, params string[] texts)
            {
                // A field name that doesn't exist makes GetField return null, and GetValue then
                // throws a NullReferenceException.
                var dropdown = (TMP_Dropdown)typeof(OptionsWindowUIComponent).GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(options);
                foreach (string text in texts) dropdown.options.Add(new TMP_Dropdown.OptionData { text = text });
            }

            Choices("_fullscreenModeDropdown", "Exclusive full screen", "Full screen window", "Maximized window", "Windowed");
            Choices("_aaDropdown", "Off", "2x", "4x", "8x");
            Choices("_shadowQualityDropdown", "Low", "Medium", "High", "Very high");
            // Every slider, including inactive ones, gets a 0 to 1 range first. Range runs after
            // this loop so that its two ranges are not reset.
            foreach (Slider slider in options.GetComponentsInChildren<Slider>(true))
            {
                slider.minValue = 0f;
                slider.maxValue = 1f;
            }

            Slider Range(string field, float min, float max)
            {
                var slider = (Slider)typeof(OptionsWindowUIComponent).GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(options);
                slider.minValue = min;
                slider.maxValue = max;
                // With whole numbers on, shadow distance steps 0 to 25 and chunk view distance
                // steps 1 to 5, one at a time.
                slider.wholeNumbers = true;
                return slider;
            }

            Range("_shadowDistanceSlider", 0f, 25f);
            Range("_chunkViewDistanceSlider", 1f, 5f);
            return options;
        }
    }
}
