/*
 * Configures the entity's AudioSource from terrain audio data once the base class has initialized.
 * It looks up the clip by id from the shared ResourceManager, applies the min/max distance and
 * looping from the data, and starts playback at once.
 */
using UnityEngine;
using Galrevia.World.Data;

namespace VelteTo.Components
{
    // Galrevia.World.AudioSourceComponent implementation
    public class ClientAudioSourceComponent : Galrevia.World.AudioSourceComponent
    {
        private AudioSource _audioSource;

        public override void Initialize(AudioSourceData data, long audioClipId, Galrevia.World.TerrainChunk chunk)
        {
            base.Initialize(data, audioClipId, chunk);
            _audioSource = GetComponent<AudioSource>();

            var resFactory = Utility.UnitySingleton<Managers.ResourceManager>.Instance;

            // When no audio clips are loaded at all, the source is left unconfigured and silent.
            if (resFactory.Resources.AudioClips.Count > 0)
            {
                var audioClip = resFactory.Resources.GetAudioClip(audioClipId);
                _audioSource.clip = audioClip;
                _audioSource.minDistance = data.DistanceMin;
                _audioSource.maxDistance = data.DistanceMax;
                _audioSource.loop = data.IsLooping;
                _audioSource.Play();
            }
        }
    }
}
