/*
 * Binds a spawned audio-source object to its saved AudioSourceData and to the TerrainChunk that
 * holds it. Initialize stores the data, names and layers the object, then registers it with the
 * chunk, and OnDestroy unregisters it. GetFullData rebuilds a savable record from the stored
 * settings plus the object's current world position.
 */
using Galrevia.Utility;
using Galrevia.World.Data;
using UnityEngine;

namespace Galrevia.World
{
    public class AudioSourceComponent : MonoBehaviour
    {
        private MeshRenderer _meshRenderer;
        public MeshRenderer MeshRenderer => _meshRenderer;

        public AudioSourceData AudioSourceData { get; private set; }
        public TerrainChunk Chunk { get; private set; }

        public PropLayer PropLayer { get; set; }

        public virtual void Initialize(AudioSourceData data, long audioClipId, TerrainChunk chunk)
        {
            AudioSourceData = data;
            name = string.Format("Audio Source ({0})", audioClipId);
            int terrainLayer = LayerMask.NameToLayer(TerrainComponent.AudioSourceLayerName);
            // Applied to the whole hierarchy so child objects share the audio-source layer too.
            gameObject.SetLayerRecursively(terrainLayer);
            Chunk = chunk;

            // Chunk
            Chunk.WriteAudioSource(this);
        }

        public AudioSourceData GetFullData()
        {
            // Position comes from the live transform, not the stored data, so moving the object
            // changes what gets saved; clip id, distances and looping are copied unchanged.
            AudioSourceData result = new AudioSourceData
            {
                AudioClipId = AudioSourceData.AudioClipId,
                PositionX = transform.position.x,
                PositionY = transform.position.y,
                PositionZ = transform.position.z,
                DistanceMin = AudioSourceData.DistanceMin,
                DistanceMax = AudioSourceData.DistanceMax,
                IsLooping = AudioSourceData.IsLooping,
            };
            return result;
        }

        private void OnDestroy()
        {
            if (Chunk != null)
            {
                Chunk.RemoveAudioSource(this);
            }
        }
    }
}
