/*
 * Describes a sound as a Unity asset: a set of clips, volume and pitch ranges, 3D settings and a
 * mixer group. Play picks a random clip and creates a temporary GameObject with an AudioSource at
 * the given position. It then applies the asset's settings and schedules the object's destruction
 * after the clip's length at its pitch. The static Spawn overloads do the same for a single clip without an
 * asset, always routing it to the AudioManager's SFX mixer group. Every call creates its own
 * GameObject, so overlapping sounds do not cut each other off.
 */
using UnityEngine;
using VelteTo.Utility;
using VelteTo.Managers;
using UnityEngine.Audio;

namespace VelteTo.Resources {
    [CreateAssetMenu(menuName = "Resources/Audio Event")]
    public class AudioEvent : ScriptableObject {
        public AudioClip[] audioClips;
        public const float DefaultMinDistance = 1f;
        public const float DefaultMaxDistance = 10f;

        // ranges
        public RangedFloat volume;
        public RangedFloat pitch;

        public bool isVolumeRandom = true;
        public bool isPitchRandom = true;

        public bool isThreeDimensional = false;

        public float minDistance = DefaultMinDistance;
        public float maxDistance = DefaultMaxDistance;

        public AudioMixerGroup audioMixerGroup;

        /// <summary>
        /// Plays the audio event at a location
        /// </summary>
        /// <param name="position">Position to play sound at</param>
        /// <param name="newVolume">Optional volume to play this sound at</param>
        public void Play(Vector3 position, float newVolume = -1) {
            // With no clips or no mixer group, the call logs an error and plays nothing.
            if (audioClips.Length == 0 || audioMixerGroup == null) {
                Debug.LogError("Invalid AudioEvent!");
                return;
            }

            // The integer Random.Range excludes its upper bound, so the index runs from 0 to
            // Length - 1.
            AudioClip currentAudioClip = audioClips[UnityEngine.Random.Range(0, audioClips.Length)];

            // create the game object to plat the sound
            var audioHolder = new GameObject("AudioEvent (" + currentAudioClip.name + ")") {
                transform = {
                    position = position
                }
            };

            // add the audio source to play the sound
            var audioSource = audioHolder.AddComponent<AudioSource>();
            audioSource.outputAudioMixerGroup = audioMixerGroup;
            audioSource.clip = currentAudioClip;

            // set random volume/pitch, if needed.
            if (isVolumeRandom) {
                audioSource.volume = volume.GetRandomValue();
            }

            // -1 means no volume was passed; any other value, including 0, overrides the random
            // volume set just above. For example, a random 0.6 with newVolume 0.3 plays at 0.3.
            if (newVolume != -1) {
                audioSource.volume = newVolume;
            }

            if (isPitchRandom) {
                audioSource.pitch = pitch.GetRandomValue();
            }

            // destroy the audioholder gameobject once the audio clip has completed
            Destroy(audioHolder, currentAudioClip.length / audioSource.pitch);

            audioSource.minDistance = this.minDistance;
            audioSource.maxDistance = this.maxDistance;
            audioSource.spatialBlend = isThreeDimensional ? 1f : 0f;
            // Linear rolloff fades a 3D sound from full volume at minDistance to silence at
            // maxDistance; with a spatialBlend of 0 the distances have no audible effect.
            audioSource.rolloffMode = AudioRolloffMode.Linear;

            audioSource.Play();
        }

        /// <summary>
        /// Plays the audio event - position is zero
        /// </summary>
        public void Play() {
            Play(Vector3.zero);
        }

        /// <summary>
        /// Spawns an audio event at a particular location which is not attached to any game object
        /// </summary>
        public static void Spawn(AudioClip clip, Vector3 position, float minDistance, float maxDistance, bool is3D) {
            // create the game object to plat the sound
            var audioHolder = new GameObject("AudioEvent (" + clip.name + ")") {
                transform = {
                    position = position
                }
            };

            // add the audio source to play the sound
            var audioSource = audioHolder.AddComponent<AudioSource>();
            // Spawned sounds get no volume or pitch randomisation and play at the AudioSource's
            // default volume and pitch.
            audioSource.outputAudioMixerGroup = VelteTo.Utility.UnitySingleton<AudioManager>.Instance.SfxAudioMixerGroup;
            audioSource.clip = clip;

            // destroy the audioholder gameobject once the audio clip has completed
            Destroy(audioHolder, clip.length);

            audioSource.minDistance = minDistance;
            audioSource.maxDistance = maxDistance;
            if (is3D) {
                audioSource.spatialBlend = 1f;
            } else {
                audioSource.spatialBlend = 0f;
            }
            audioSource.rolloffMode = AudioRolloffMode.Linear;

            audioSource.Play();
        }

        /// <summary>
        /// Spawns an audio event at a particular location which is not attached to any game object
        /// </summary>
        public static void Spawn(AudioClip clip, Vector3 position, bool is3D) {
            Spawn(clip, position, DefaultMinDistance, DefaultMaxDistance, is3D);
        }

        /// <summary>
        /// Spawns a 2D (non-attenuating) audio event at a particular location
        /// </summary>
        public static void Spawn2D(AudioClip clip) {
            // Position zero does not matter here, because a spatialBlend of 0 ignores distance.
            Spawn(clip, Vector3.zero, DefaultMinDistance, DefaultMaxDistance, false);
        }
    }
}
