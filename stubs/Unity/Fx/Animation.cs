// Stand-in for Unity's Animator, RuntimeAnimatorController, AnimationClip and AnimationEvent.
// Inert: nothing is animated and no animation event is sent; the Animator keeps its parameters,
// its controller and the state last played, so callers can read back what they set.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class AnimationEvent
    {
        public string functionName { get; set; } = "";
        public float time { get; set; }
    }

    public sealed class AnimationClip : Object
    {
        [SerializeField] float m_Length;
        [SerializeField] AnimationEvent[] m_Events = Array.Empty<AnimationEvent>();

        public float length => m_Length;
        public float frameRate { get; set; } = 60f;
        public AnimationEvent[] events { get => (AnimationEvent[])m_Events.Clone(); set => m_Events = (AnimationEvent[])(value ?? Array.Empty<AnimationEvent>()).Clone(); }

        /// <summary>Adds the event, keeping the events in time order.</summary>
        public void AddEvent(AnimationEvent evt) => m_Events = m_Events.Append(evt).OrderBy(e => e.time).ToArray();
    }

    /// <summary>An animator controller asset; the project's start gives it its clips (field m_AnimationClips).</summary>
    public class RuntimeAnimatorController : Object
    {
        [SerializeField] AnimationClip[] m_AnimationClips = Array.Empty<AnimationClip>();
        public AnimationClip[] animationClips => (AnimationClip[])m_AnimationClips.Clone();
    }

    public struct AnimatorStateInfo
    {
        public int shortNameHash { get; internal set; }
        public int fullPathHash { get; internal set; }
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public float speed { get; internal set; }
        public bool IsName(string name) { int h = Animator.StringToHash(name); return h == shortNameHash || h == fullPathHash; }
    }

    public class Animator : Behaviour
    {
        [NonSerialized] readonly Dictionary<int, object> m_Params = new Dictionary<int, object>();
        [NonSerialized] string m_State;
        [NonSerialized] float m_StateStart;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }

        /// <summary>A stable 32-bit hash of the name (FNV-1a).</summary>
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name ?? "") h = (h ^ c) * 16777619;
            return (int)h;
        }

        T Get<T>(int id) => m_Params.TryGetValue(id, out object v) && v is T t ? t : default;

        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => m_Params[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => Get<bool>(id);
        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) => m_Params[id] = value;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => Get<float>(id);
        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public void SetInteger(int id, int value) => m_Params[id] = value;
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => Get<int>(id);

        /// <summary>A trigger stays set (GetBool is true) until ResetTrigger, as no transition consumes it.</summary>
        public void SetTrigger(string name) => SetBool(name, true);
        public void SetTrigger(int id) => SetBool(id, true);
        public void ResetTrigger(string name) => SetBool(name, false);
        public void ResetTrigger(int id) => SetBool(id, false);

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
        {
            m_State = stateName;
            m_StateStart = Time.time - normalizedTime * StateLength();
        }

        float StateLength()
        {
            AnimationClip clip = runtimeAnimatorController?.animationClips.FirstOrDefault(c => c != null && c.name == m_State);
            return clip != null && clip.length > 0f ? clip.length : 1f;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => m_State == null ? default : new AnimatorStateInfo
        {
            shortNameHash = StringToHash(m_State),
            fullPathHash = StringToHash("Base Layer." + m_State),
            length = StateLength(),
            speed = speed,
            normalizedTime = (Time.time - m_StateStart) * speed / StateLength(),
        };
    }
}
