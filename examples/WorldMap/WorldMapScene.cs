/*
 * What a Unity project gives the world library before it runs: the layers of the project settings,
 * the blank placeholder assets that GalreviaResources loads from the Resources folders, and the
 * terrain object of a scene with its entities, materials and water plane.
 */
using Galrevia.World;
using Galrevia.World.Components;
using Galrevia.World.Resources;
using UnityEngine;

namespace WorldMap
{
    public static class WorldMapScene
    {
        public static GalreviaResources LoadResources()
        {
            // Defines the layer names before any object is made, for the terrain, entities, props,
            // audio sources and map blips to use.
            EngineHost.DefineLayers(TerrainComponent.LayerName, TerrainComponent.EntityLayerName, TerrainComponent.PropLayerName,
                TerrainComponent.AudioSourceLayerName, "MapBlip");
            // Set only while the placeholders are made and registered; the finally block clears it
            // even when a registration throws.
            EngineHost.BuildingAssets = true;
            try
            {
                var prop = new GameObject("Prop");
                prop.AddComponent<PropComponent>();
                EngineHost.RegisterResource("Prefabs/Prop", prop);

                var blip = new GameObject("MapBlip");
                var quad = GameObject.CreatePrimitive(PrimitiveType.Quad);
                quad.transform.SetParent(blip.transform, false);
                // The previewQuad field is named by a string, so the compiler does not check it
                // against MapBlipComponent; a renamed field shows up only at run time.
                EngineHost.SetField(blip.AddComponent<MapBlipComponent>(), "previewQuad", quad);
                EngineHost.RegisterResource("Prefabs/MapBlip", blip);

                var audioSource = new GameObject("AudioSource");
                audioSource.AddComponent<AudioSourceComponent>();
                EngineHost.RegisterResource("Prefabs/AudioSource", audioSource);

                var rock = GameObject.CreatePrimitive(PrimitiveType.Cube);
                rock.name = "0-rock";
                EngineHost.RegisterResource("Models/0-rock", rock);
                EngineHost.RegisterResource("Effects/0-dust", new GameObject("0-dust"));
                EngineHost.RegisterResource("Icons/0-marker", new Texture2D(32, 32) { name = "0-marker" });
                var ambience = ScriptableObject.CreateInstance<Ambience>();
                ambience.name = "0-clear";
                EngineHost.RegisterResource("Ambiences/0-clear", ambience);
                EngineHost.RegisterResource("AudioClips/0-wind", new AudioClip { name = "0-wind" });
            }
            finally
            {
                EngineHost.BuildingAssets = false;
            }

            // Made and initialized only after every placeholder is registered, since it loads them
            // from the Resources paths given above.
            var resources = new GalreviaResources();
            resources.Initialize();
            return resources;
        }

        /// <summary>The terrain object; its chunks become its children, so the entities and water stand beside it.</summary>
        public static TerrainComponent CreateTerrain()
        {
            var terrain = new GameObject("Terrain").AddComponent<TerrainComponent>();
            var entities = new GameObject("Entities").AddComponent<EntitiesComponent>();
            var water = GameObject.CreatePrimitive(PrimitiveType.Plane);
            water.name = "Water";
            // Water is one of Unity's built-in layers, so LoadResources does not define it.
            water.layer = LayerMask.NameToLayer("Water");
            // A Unity plane is 10 x 10 units, so this scale makes the water 1000 x 1000 units.
            water.transform.localScale = new Vector3(100f, 1f, 100f);

            // These private fields are set by name, as a scene's inspector would set them; the
            // caller runs Initialize on the returned terrain only afterwards.
            EngineHost.SetField(terrain, "_entities", entities);
            EngineHost.SetField(terrain, "_waterPlane", water);
            EngineHost.SetField(terrain, "_surfaceMaterial", new Material(Shader.Find("Standard")) { mainTexture = new Texture2D(512, 128) });
            EngineHost.SetField(terrain, "_sideMaterial", new Material(Shader.Find("Standard")) { mainTexture = new Texture2D(512, 64) });
            return terrain;
        }
    }
}
