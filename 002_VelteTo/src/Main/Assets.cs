/*
 * The project's assets as its Resources folders and prefabs would hold them: the manager prefabs
 * that UnitySingleton loads, the placeholders that GalreviaResources and ResourceManager load, and
 * the shared assets the scenes point at. Art, models and sounds are blank placeholders.
 */
using System.Collections.Generic;
using System.Linq;
using Galrevia.World;
using Galrevia.World.Resources;
using UnityEngine;
using UnityEngine.Audio;
using VelteTo.Components;
using VelteTo.Managers;
using VelteTo.Resources;
using static VelteTo.Main.SceneBuilding;

namespace VelteTo.Main
{
    /// <summary>
    /// Register builds everything once. The scene builders then read the results back through the
    /// static properties below, which stay null until Register has run.
    /// </summary>
    internal static class Assets
    {
        /// <summary>The models the world's data names: props, entities and items (ids as in the model names).</summary>
        private static readonly string[] ModelNames =
        {
            "cube", "tree", "character", "chest", "fishing-spot", "rock", "stove", "anvil", "altar", "vault",
            "coins", "sword", "shield", "raw-fish", "cooked-fish", "frying-pan", "fishing-rod", "copper-ore", "hair", "beard",
        };

        /// <summary>
        /// Network entity prefab that the Game scene hands to WorldManager as _entityPrefab.
        /// </summary>
        internal static GameObject EntityPrefab { get; private set; }
        internal static GameObject PlayerControllerPrefab { get; private set; }
        /// <summary>
        /// UI cell prefabs made by GamePrefabs and passed to the Game scene's windows and UI
        /// manager.
        /// </summary>
        internal static GameObject InventoryItemCell { get; private set; }
        internal static GameObject ChatBubble { get; private set; }
        internal static GameObject Healthbar { get; private set; }
        internal static GameObject DamageText { get; private set; }
        internal static GameObject QuestLogCell { get; private set; }
        internal static GameObject SpellEffectCell { get; private set; }
        internal static GameObject TextLine { get; private set; }
        /// <summary>
        /// These are three groups of one mixer named Mixer; Sound and the audio source prefab route
        /// to the Sfx group.
        /// </summary>
        internal static AudioMixerGroup SfxGroup { get; private set; }
        internal static AudioMixerGroup MusicGroup { get; private set; }
        internal static AudioMixerGroup MainGroup { get; private set; }
        /// <summary>
        /// Blank sheets of 512 by 128 and 512 by 64 pixels; only their sizes and names are set
        /// here.
        /// </summary>
        internal static Texture2D TerrainSheet { get; private set; }
        internal static Texture2D TerrainSideSheet { get; private set; }

        internal static void Register()
        {
            // Layers are defined first because the prefab builders below look them up with
            // LayerMask.NameToLayer, which gives -1 for a name that is not defined.
            EngineHost.DefineLayers(TerrainComponent.LayerName, TerrainComponent.EntityLayerName, TerrainComponent.PropLayerName,
                TerrainComponent.AudioSourceLayerName, "MapBlip", "LocalPlayerEntity", "ItemIconRender");
            // The flag is raised for the whole build and lowered in finally, so EngineHost leaves
            // asset-building mode even if a step throws.
            EngineHost.BuildingAssets = true;
            try
            {
                var mixer = new AudioMixer { name = "Mixer" };
                SfxGroup = new AudioMixerGroup { name = "Sfx", audioMixer = mixer };
                MusicGroup = new AudioMixerGroup { name = "Music", audioMixer = mixer };
                MainGroup = new AudioMixerGroup { name = "Master", audioMixer = mixer };
                TerrainSheet = new Texture2D(512, 128) { name = "terrain-tiles" };
                TerrainSideSheet = new Texture2D(512, 64) { name = "terrain-sides" };

                // This runs after the mixer groups exist, since the audio source prefab it
                // registers is routed to SfxGroup.
                RegisterWorldResources();
                GamePrefabs();
                EngineHost.RegisterResource("Textures/cursor-default", new Texture2D(32, 32) { name = "cursor-default" });
                // Clip names act as the state names: Idle, WalkHop and Attack for characters, and
                // Closed and Open for chests.
                EngineHost.RegisterResource("Animations/Character", Controller("Character", "Idle", "WalkHop", "Attack"));
                EngineHost.RegisterResource("Animations/TreasureChest", Controller("TreasureChest", "Closed", "Open"));

                // Each manager is registered at the top of the resource paths under its GameObject
                // name, for example GameManager.
                foreach (GameObject manager in new[]
                         {
                             NewObject("NetworkManager").AddComponent<NetworkManager>().gameObject,
                             NewObject("GameManager").AddComponent<GameManager>().gameObject,
                             NewObject("EventManager").AddComponent<EventManager>().gameObject,
                             NewObject("PreferencesManager").AddComponent<PreferencesManager>().gameObject,
                             ResourceManagerPrefab(),
                         })
                {
                    EngineHost.RegisterResource(manager.name, manager);
                }
            }
            finally
            {
                EngineHost.BuildingAssets = false;
            }
        }

        /// <summary>The prefabs of the Game scene: network entity, player controller and UI cells.</summary>
        private static void GamePrefabs()
        {
            // Tag, layer and network component are set on the prefab, so every entity spawned from
            // it carries them.
            EntityPrefab = NewObject("NetworkEntity");
            EntityPrefab.tag = "Entity";
            EntityPrefab.layer = LayerMask.NameToLayer(TerrainComponent.EntityLayerName);
            EntityPrefab.AddComponent<NetworkEntityComponent>();

            // Terrain clicks and entity focus use separate masks, each built from a single layer
            // name.
            var input = NewObject("PlayerController").AddComponent<PlayerInputComponent>();
            Set(input, ("_terrainLayerMask", (LayerMask)LayerMask.GetMask(TerrainComponent.LayerName)),
                ("_focusLayerMask", (LayerMask)LayerMask.GetMask(TerrainComponent.EntityLayerName)));
            Fill(input);
            // The camera is the one Fill created for _camera. An orbital transposer 14 units up
            // and 16 behind sets the follow offset.
            var orbit = Get<Cinemachine.CinemachineVirtualCamera>(input, "_camera").gameObject.AddComponent<Cinemachine.CinemachineOrbitalTransposer>();
            orbit.m_FollowOffset = new Vector3(0f, 14f, -16f);
            PlayerControllerPrefab = input.gameObject;

            // Widgets are built without a parent, so each one stays a free-standing prefab.
            InventoryItemCell = Widget<UI.InventoryItemUIComponent>("InventoryItem", null).gameObject;
            ChatBubble = Widget<UI.ChatBubbleUIComponent>("ChatBubble", null).gameObject;
            Healthbar = Widget<UI.HealthbarUIComponent>("Healthbar", null).gameObject;
            DamageText = Widget<UI.DamageTextUIComponent>("DamageText", null).gameObject;
            var questLogCell = Widget<UI.QuestLogCellUIComponent>("QuestLogCell", null);
            // The cell's button is wired to the cell's own OnClick before the object is stored as
            // the prefab.
            Wire(questLogCell.GetComponent<UnityEngine.UI.Button>(), questLogCell.OnClick);
            QuestLogCell = questLogCell.gameObject;
            SpellEffectCell = Widget<UI.SpellEffectCellUIComponent>("SpellEffectCell", null).gameObject;
            // A bare text line; the Game scene reuses it both as the chat message prefab and as
            // the quest line prefab.
            TextLine = NewUI("TextLine");
            TextLine.AddComponent<TMPro.TextMeshProUGUI>();
        }

        /// <summary>What GalreviaResources loads: the terrain's prefabs, models, effects, icons, ambiences and clips.</summary>
        private static void RegisterWorldResources()
        {
            // Registered paths take the form folder/name, such as Prefabs/Prop or
            // Models/2-character.
            EngineHost.RegisterResource("Prefabs/Prop", NewObject("Prop").AddComponent<PropComponent>().gameObject);

            // The blip's preview quad is a child primitive, handed to the component through its
            // previewQuad field.
            var mapBlip = NewObject("MapBlip").AddComponent<ClientMapBlipComponent>();
            GameObject quad = GameObject.CreatePrimitive(PrimitiveType.Quad);
            quad.transform.SetParent(mapBlip.transform, false);
            Set(mapBlip, ("previewQuad", quad));
            EngineHost.RegisterResource("Prefabs/MapBlip", mapBlip.gameObject);

            GameObject audioSource = NewObject("AudioSource");
            audioSource.AddComponent<AudioSource>().outputAudioMixerGroup = SfxGroup;
            audioSource.AddComponent<ClientAudioSourceComponent>();
            EngineHost.RegisterResource("Prefabs/AudioSource", audioSource);

            // The array index is the model id. Id 2, character, is a capsule with the body and
            // sockets; id 16, fishing-rod, gets a line socket; every other id is a cube. For
            // example, index 5 registers Models/5-rock.
            for (int id = 0; id < ModelNames.Length; id++)
            {
                GameObject model = GameObject.CreatePrimitive(id == 2 ? PrimitiveType.Capsule : PrimitiveType.Cube);
                model.name = $"{id}-{ModelNames[id]}";
                model.layer = LayerMask.NameToLayer(TerrainComponent.EntityLayerName);
                if (id == 2) CharacterBody(model.transform);
                if (id == 16) NewObject("socket-fishing-line", model.transform);
                EngineHost.RegisterResource("Models/" + model.name, model);
            }

            // Effects, icons, ambiences and clips use the same id-name path pattern as the models.
            EngineHost.RegisterResource("Effects/0-splash", new GameObject("0-splash"));
            EngineHost.RegisterResource("Effects/1-hit", new GameObject("1-hit"));
            EngineHost.RegisterResource("Effects/2-ritual", new GameObject("2-ritual"));
            EngineHost.RegisterResource("Icons/0-marker", new Texture2D(16, 16) { name = "0-marker" });
            EngineHost.RegisterResource("Icons/1-ritual", new Texture2D(16, 16) { name = "1-ritual" });
            var ambience = ScriptableObject.CreateInstance<Ambience>();
            ambience.name = "0-clear";
            EngineHost.RegisterResource("Ambiences/0-clear", ambience);
            // Harbour mist turns fog on and sets color grading values; the clear ambience keeps
            // the ScriptableObject's defaults.
            var mist = ScriptableObject.CreateInstance<Ambience>();
            (mist.name, mist.isFogEnabled, mist.fogStartColor, mist.fogRateOverTime) = ("1-harbour-mist", true, new Color(0.7f, 0.75f, 0.8f), 20f);
            (mist.brightness, mist.saturation, mist.contrast, mist.redOutRedIn, mist.greenOutGreenIn, mist.blueOutBlueIn) = (-5f, -20f, 10f, 90f, 95f, 110f);
            EngineHost.RegisterResource("Ambiences/1-harbour-mist", mist);
            EngineHost.RegisterResource("AudioClips/0-waves", new AudioClip { name = "0-waves", length = 10f });
        }

        /// <summary>What EquipmentComponent looks for in a character model: the body with its skin, pants and shirt materials, and the sockets.</summary>
        internal static void CharacterBody(Transform model)
        {
            // The body is named human, and its three materials are in the order skin, pants,
            // shirt; the capsule's own collider is removed.
            GameObject body = GameObject.CreatePrimitive(PrimitiveType.Capsule);
            body.name = "human";
            Object.DestroyImmediate(body.GetComponent<Collider>());
            body.transform.SetParent(model, false);
            body.GetComponent<MeshRenderer>().sharedMaterials = new[] { "skin", "pants", "shirt" }.Select(m => new Material(Shader.Find("Standard")) { name = m }).ToArray();
            // Six empty children, socket-hair through socket-legs, are placed directly under the
            // model rather than under the body.
            foreach (string socket in new[] { "hair", "mainhand", "offhand", "head", "torso", "legs" })
                NewObject("socket-" + socket, model);
        }

        /// <summary>
        /// The clip list and clip lengths are written into internal fields through
        /// EngineHost.SetField; each clip lasts 0.5 seconds.
        /// </summary>
        private static RuntimeAnimatorController Controller(string name, params string[] clips)
        {
            var controller = new RuntimeAnimatorController { name = name };
            EngineHost.SetField(controller, "m_AnimationClips", clips.Select(c =>
            {
                var clip = new AnimationClip { name = c };
                EngineHost.SetField(clip, "m_Length", 0.5f);
                return clip;
            }).ToArray());
            return controller;
        }

        /// <summary>
        /// Each sound is an AudioEvent with one 0.5-second clip on the Sfx group, named after its
        /// key.
        /// </summary>
        internal static AudioEvent Sound(string name)
        {
            var sound = ScriptableObject.CreateInstance<AudioEvent>();
            sound.name = name;
            sound.audioClips = new[] { new AudioClip { name = name, length = 0.5f } };
            sound.audioMixerGroup = SfxGroup;
            return sound;
        }

        /// <summary>
        /// Makes count blank 16 by 16 sprites named prefix-0 up to prefix-(count-1), each with its
        /// pivot at the corner.
        /// </summary>
        private static List<Sprite> Sprites(string prefix, int count)
            => Enumerable.Range(0, count).Select(i => Sprite.Create(new Texture2D(16, 16) { name = $"{prefix}-{i}" }, new Rect(0, 0, 16, 16), Vector2.zero)).ToList();

        /// <summary>
        /// Makes count objects with a mesh filter and renderer but no mesh, for example hair-0 to
        /// hair-3.
        /// </summary>
        private static List<GameObject> Models(string name, int count)
            => Enumerable.Range(0, count).Select(i =>
            {
                GameObject model = NewObject($"{name}-{i}");
                model.AddComponent<MeshFilter>();
                model.AddComponent<MeshRenderer>();
                return model;
            }).ToList();

        /// <summary>
        /// The resource manager's private fields are filled by name, so each string here must name
        /// a field of ResourceManager.
        /// </summary>
        private static GameObject ResourceManagerPrefab()
        {
            var resources = NewObject("ResourceManager").AddComponent<ResourceManager>();
            var nameText = NewObject("EntityNameText").AddComponent<TMPro.TextMeshPro>();
            GameObject questMarker = NewObject("QuestMarker");
            questMarker.AddComponent<TMPro.TextMeshPro>().text = "!";
            Fill(questMarker.AddComponent<QuestMarkerComponent>());
            var viewCamera = NewObject("CharacterViewCamera").AddComponent<Camera>();
            GameObject fog = NewObject("PlayerFog");
            fog.AddComponent<ParticleSystem>();
            fog.AddComponent<PlayerFogControllerComponent>();
            GameObject puff = NewObject("FootstepPuff");
            puff.AddComponent<ParticleSystem>();
            GameObject fishingLine = NewObject("FishingLine");
            fishingLine.AddComponent<LineRenderer>();
            GameObject bobber = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            bobber.name = "FishingBobber";

            // Hair and clothing share all six colors; skin takes indexes 1 to 3 of this list.
            var colors = new List<Color> { Color.black, new Color(0.45f, 0.3f, 0.15f), new Color(0.9f, 0.8f, 0.4f), Color.gray, Color.red, Color.white };
            // Icon lists are sized from the enums, so InteractionType's 15 values give 15
            // interaction sprites, and a new enum value adds an icon.
            Set(resources,
                ("_entityNameTextPrefab", nameText.gameObject), ("_entityQuestMarkerPrefab", questMarker),
                ("_mapBlipSprites", Sprites("map-blip", 4)),
                ("_interactionIcons", Sprites("interaction", System.Enum.GetValues(typeof(InteractionType)).Length)),
                ("_skillIcons", Sprites("skill", System.Enum.GetValues(typeof(Skill)).Length)),
                ("_hairModels", Models("hair", 4)), ("_facialHairModels", Models("facial-hair", 3)),
                ("_hairColors", colors), ("_clothingColors", colors), ("_skinColors", colors.Skip(1).Take(3).ToList()),
                ("_musicTracks", new List<AudioClip> { new AudioClip { name = "menu-theme", length = 120f }, new AudioClip { name = "harbour-theme", length = 120f } }),
                ("_characterViewCameraPrefab", viewCamera.gameObject), ("_playerFogPrefab", fog),
                ("_playerFootstepPuffParticlesPrefab", puff), ("_fishingLinePrefab", fishingLine), ("_fishingBobberPrefab", bobber));
            // Each name becomes a field name by adding a prefix and suffix; for example, levelUp
            // sets _levelUpAudioEvent.
            foreach (string sound in new[] { "footstep", "cookingSuccess", "cookingBurnt", "cookingMoveCookware", "cookingMoveIngredient",
                         "errorBoop", "levelUp", "fishingStart", "fishingStop", "itemPickup", "itemPickupCoins" })
            {
                EngineHost.SetField(resources, "_" + sound + "AudioEvent", Sound(sound));
            }

            return resources.gameObject;
        }
    }
}
