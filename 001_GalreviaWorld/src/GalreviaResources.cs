/*
 * Loads prefabs and id-keyed assets from Unity Resources folders in one Initialize pass, then
 * serves them by numeric id. Each asset's id is the number before the first hyphen in its asset
 * name; names that fail to parse or reuse a taken id are skipped with a warning, so the first
 * asset loaded for an id wins. The Get methods fall back to the entry with id 0 for unknown ids;
 * if that entry is absent too, the dictionary indexer throws KeyNotFoundException.
 */
using Galrevia.World.Resources;
using System.Collections.Generic;
using UnityEngine;

namespace Galrevia.World
{
    public class GalreviaResources
    {
        public GameObject PropPrefab { get; private set; }
        public GameObject AudioSourcePrefab { get; private set; }
        public GameObject MapBlipPrefab { get; private set; }

        /// <summary>
        /// Read-only views over the private tables; ambiences have no such view and are reached
        /// only through GetAmbience.
        /// </summary>
        public IReadOnlyDictionary<ushort, GameObject> Models => _models;
        public IReadOnlyDictionary<long, GameObject> Effects => _effects;
        public IReadOnlyDictionary<long, Texture2D> Icons => _icons;
        public IReadOnlyDictionary<long, AudioClip> AudioClips => _audioClips;

        /// <summary>
        /// Models are keyed by ushort, so their ids must fit 0 to 65535.
        /// </summary>
        private Dictionary<ushort, GameObject> _models = new Dictionary<ushort, GameObject>();
        private Dictionary<long, GameObject> _effects = new Dictionary<long, GameObject>();
        private Dictionary<long, Texture2D> _icons = new Dictionary<long, Texture2D>();
        private Dictionary<long, Ambience> _ambiences = new Dictionary<long, Ambience>();
        private Dictionary<long, AudioClip> _audioClips = new Dictionary<long, AudioClip>();

        public void Initialize()
        {
            // Resources.Load returns null if the prefab is absent, so these properties can be null
            // without any warning here.
            PropPrefab = UnityEngine.Resources.Load<GameObject>("Prefabs/Prop");
            MapBlipPrefab = UnityEngine.Resources.Load<GameObject>("Prefabs/MapBlip");
            AudioSourcePrefab= UnityEngine.Resources.Load<GameObject>("Prefabs/AudioSource");

            // Load models.
            _models = new Dictionary<ushort, GameObject>();
            foreach (GameObject obj in UnityEngine.Resources.LoadAll<GameObject>("Models"))
            {
                // Splitting into at most two parts keeps only the text before the first hyphen as
                // the id: "12-Rock-Large" gives "12" and "Rock-Large", so the id is 12; a name
                // with no hyphen stays whole, so "Rock" fails parsing and is skipped.
                string[] split = obj.name.Split(new[] { '-' }, 2);
                ushort modelID;
                // ushort parsing also rejects negative or too-large numbers, so a model named
                // "70000-Tree" is skipped.
                if (!ushort.TryParse(split[0], out modelID))
                {
                    Debug.LogWarning("[GalreviaResources] Model object " + obj.name + " did not have a model id as the first part of its name. Skipping it.");
                    continue;
                }

                // On a duplicate id the first asset stays; the log names both assets so the clash
                // can be traced.
                if (_models.ContainsKey(modelID))
                {
                    Debug.LogWarning(string.Format("[GalreviaResources] Model object {0} tried to take id {1} but it was already in use by {2}. Skipping it.", obj.name, modelID, _models[modelID].name));
                    continue;
                }
                _models.Add(modelID, obj);
            }
            // The logged count shows how many assets passed the id checks.
            Debug.Log(string.Format("Loaded {0} models.", _models.Count));

            // Load Effects.
            foreach (GameObject obj in UnityEngine.Resources.LoadAll<GameObject>("Effects"))
            {
                string[] split = obj.name.Split(new[] { '-' }, 2);
                // Effect ids are parsed as ushort although the table is keyed by long, so effect
                // ids above 65535 are skipped; the parsed value widens to long on insertion.
                ushort effectID;
                if (!ushort.TryParse(split[0], out effectID))
                {
                    Debug.LogWarning("[GalreviaResources] Effect object " + obj.name + " did not have an id as the first part of its name. Skipping it.");
                    continue;
                }

                if (_effects.ContainsKey(effectID))
                {
                    Debug.LogWarning(string.Format("[GalreviaResources] Effect object {0} tried to take id {1} but it was already in use by {2}. Skipping it.", obj.name, effectID, _effects[effectID].name));
                    continue;
                }
                _effects.Add(effectID, obj);
            }
            Debug.Log(string.Format("Loaded {0} effects.", _effects.Count));

            // Load icons.
            _icons = new Dictionary<long, Texture2D>();
            foreach (Texture2D obj in UnityEngine.Resources.LoadAll<Texture2D>("Icons"))
            {
                string[] split = obj.name.Split(new[] { '-' }, 2);
                // Icons, ambiences and audio clips take long ids, so far larger numbers are
                // accepted than for models.
                long iconID;
                if (!long.TryParse(split[0], out iconID))
                {
                    Debug.LogWarning("[GalreviaResources] Icon " + obj.name + " did not have an id as the first part of its name. Skipping it.");
                    continue;
                }

                if (_icons.ContainsKey(iconID))
                {
                    Debug.LogWarning(string.Format("[GalreviaResources] Icon {0} tried to take id {1} but it was already in use by {2}. Skipping it.", obj.name, iconID, _icons[iconID].name));
                    continue;
                }
                _icons.Add(iconID, obj);
            }
            Debug.Log(string.Format("Loaded {0} icons.", _icons.Count));

            // Load ambiences.
            _ambiences = new Dictionary<long, Ambience>();
            // LoadAll<Ambience> returns only objects of that type under Ambiences, so other assets
            // there are ignored.
            foreach (Ambience obj in UnityEngine.Resources.LoadAll<Ambience>("Ambiences"))
            {
                string[] split = obj.name.Split(new[] { '-' }, 2);
                long ambienceID;
                if (!long.TryParse(split[0], out ambienceID))
                {
                    Debug.LogWarning("[GalreviaResources] Ambience " + obj.name + " did not have an id as the first part of its name. Skipping it.");
                    continue;
                }

                if (_ambiences.ContainsKey(ambienceID))
                {
                    Debug.LogWarning(string.Format("[GalreviaResources] Ambience {0} tried to take id {1} but it was already in use by {2}. Skipping it.", obj.name, ambienceID, _ambiences[ambienceID].name));
                    continue;
                }
                _ambiences.Add(ambienceID, obj);
            }
            Debug.Log(string.Format("Loaded {0} ambiences.", _ambiences.Count));

            // Load AudioClips.
            foreach (AudioClip obj in UnityEngine.Resources.LoadAll<AudioClip>("AudioClips"))
            {
                string[] split = obj.name.Split(new[] { '-' }, 2);
                long soundID;
                if (!long.TryParse(split[0], out soundID))
                {
                    Debug.LogWarning("[GalreviaResources] AudioClip " + obj.name + " did not have an id as the first part of its name. Skipping it.");
                    continue;
                }

                if (_audioClips.ContainsKey(soundID))
                {
                    Debug.LogWarning(string.Format("[GalreviaResources] AudioClip {0} tried to take id {1} but it was already in use by {2}. Skipping it.", obj.name, soundID, _audioClips[soundID].name));
                    continue;
                }
                _audioClips.Add(soundID, obj);
            }
            Debug.Log(string.Format("Loaded {0} AudioClips.", _audioClips.Count));
        }

        public GameObject GetModel(ushort id)
        {
            // Any id not loaded, such as a model whose asset was skipped, resolves to model 0:
            // GetModel(42) with no entry 42 returns _models[0].
            if (!_models.ContainsKey(id)) return _models[0];
            return _models[id];
        }

        public GameObject GetEffect(long id)
        {
            // Same fallback as GetModel; id 0 must exist in the effect table for missing ids to
            // resolve.
            if (!_effects.ContainsKey(id)) return _effects[0];
            return _effects[id];
        }

        public Texture2D GetIcon(long id)
        {
            if (!_icons.ContainsKey(id)) return _icons[0];
            return _icons[id];
        }

        public Ambience GetAmbience(long id)
        {
            if (!_ambiences.ContainsKey(id)) return _ambiences[0];
            return _ambiences[id];
        }

        public AudioClip GetAudioClip(long id)
        {
            // A sound id that collided during loading, or never existed, gets clip 0 instead.
            if (!_audioClips.ContainsKey(id)) return _audioClips[0];
            return _audioClips[id];
        }
    }
}
