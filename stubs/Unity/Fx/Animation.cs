// Stand-in for Unity's Animator, RuntimeAnimatorController, AnimationClip and AnimationEvent.
// Inert: nothing is animated and no animation event is sent; the Animator keeps its parameters
// and its controller.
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

        /// <summary>Adds the event, keeping the events in time order.</summary>
        public void AddEvent(AnimationEvent evt) => m_Events = m_Events.Append(evt).OrderBy(e => e.time).ToArray();
    }

    /// <summary>An animator controller asset; the project's start gives it its clips (field m_AnimationClips).</summary>
    public class RuntimeAnimatorController : Object
    {
        [SerializeField] AnimationClip[] m_AnimationClips = Array.Empty<AnimationClip>();
        public AnimationClip[] animationClips => (AnimationClip[])m_AnimationClips.Clone();
    }

    public class Animator : Behaviour
    {
        [NonSerialized] readonly Dictionary<int, object> m_Params = new Dictionary<int, object>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        /// <summary>A stable 32-bit hash of the name (FNV-1a).</summary>
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name ?? "") h = (h ^ c) * 16777619;
            return (int)h;
        }

        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => m_Params[id] = value;

        /// <summary>A trigger stays set, as no transition consumes it.</summary>
        public void SetTrigger(string name) => SetBool(name, true);
    }
}
