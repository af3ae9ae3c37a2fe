// Stand-in for Unity's audio: there is no sound output. AudioSource keeps its clip, volume and
// playing state, and reports on the log what it starts playing; AudioMixer keeps its parameters.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public sealed class AudioClip : Object
    {
        public float length { get; set; } = 1f;
    }

    public class AudioSource : Behaviour
    {
        float m_StartTime;
        bool m_Playing;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        /// <summary>Playing from Play until Stop, or until a non-looping clip's length has passed.</summary>
        public bool isPlaying => m_Playing && (loop || clip == null || Time.time - m_StartTime < clip.length / Mathf.Max(0.01f, Mathf.Abs(pitch)));
        public float time { get => isPlaying ? (Time.time - m_StartTime) % Mathf.Max(0.001f, clip?.length ?? 1f) : 0f; set => m_StartTime = Time.time - value; }

        /// <summary>Starts playing, and reports the clip, volume, position and mixer group, since nothing is heard.</summary>
        public void Play()
        {
            m_Playing = true;
            m_StartTime = Time.time;
            Debug.Log(string.Format(CultureInfo.InvariantCulture, "[audio] plays {0} at {1:0.##} {2}{3}", clip?.name, volume, transform.position,
                outputAudioMixerGroup != null ? " through " + outputAudioMixerGroup.name : ""));
        }

        public void Stop() => m_Playing = false;
    }

    public class AudioListener : Behaviour
    {
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> m_Params = new Dictionary<string, float>();
        public bool SetFloat(string name, float value) { m_Params[name] = value; return true; }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; set; }
    }
}
