// Stand-in for the post-processing stack (UnityEngine.Rendering.PostProcessing). Inert: nothing is
// drawn; volumes, profiles, effects and their parameter overrides keep their values. A profile's
// TryGetSettings gives the effect it holds, adding it first if the profile has none, as the
// profile asset of the scene would hold it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Rendering.PostProcessing
{
    [Serializable]
    public abstract class ParameterOverride
    {
        public bool overrideState;
        internal ParameterOverride Copy() => (ParameterOverride)MemberwiseClone();
    }

    [Serializable]
    public class ParameterOverride<T> : ParameterOverride
    {
        public T value;
        public ParameterOverride() { }
    }

    [Serializable] public sealed class FloatParameter : ParameterOverride<float> { }
    [Serializable] public sealed class BoolParameter : ParameterOverride<bool> { }

    [Serializable]
    public class PostProcessEffectSettings : ScriptableObject
    {
        public BoolParameter enabled = new BoolParameter { value = true, overrideState = true };

        /// <summary>A copy whose parameters are copies too.</summary>
        internal PostProcessEffectSettings Copy()
        {
            var copy = (PostProcessEffectSettings)Instantiate(this);
            foreach (FieldInfo f in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                if (f.GetValue(this) is ParameterOverride p) f.SetValue(copy, p.Copy());
            return copy;
        }
    }

    [Serializable]
    public sealed class ColorGrading : PostProcessEffectSettings
    {
        public FloatParameter brightness = new FloatParameter(), saturation = new FloatParameter(), contrast = new FloatParameter();
        public FloatParameter mixerRedOutRedIn = new FloatParameter { value = 100f }, mixerRedOutGreenIn = new FloatParameter(), mixerRedOutBlueIn = new FloatParameter();
        public FloatParameter mixerGreenOutRedIn = new FloatParameter(), mixerGreenOutGreenIn = new FloatParameter { value = 100f }, mixerGreenOutBlueIn = new FloatParameter();
        public FloatParameter mixerBlueOutRedIn = new FloatParameter(), mixerBlueOutGreenIn = new FloatParameter(), mixerBlueOutBlueIn = new FloatParameter { value = 100f };
    }

    [Serializable] public sealed class Bloom : PostProcessEffectSettings { }
    [Serializable] public sealed class AmbientOcclusion : PostProcessEffectSettings { }

    public sealed class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public T AddSettings<T>() where T : PostProcessEffectSettings
        {
            T effect = CreateInstance<T>();
            settings.Add(effect);
            return effect;
        }

        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            outSetting = settings.OfType<T>().FirstOrDefault() ?? AddSettings<T>();
            return true;
        }

        internal PostProcessProfile Copy()
        {
            var copy = CreateInstance<PostProcessProfile>();
            copy.name = name;
            copy.settings = settings.Select(s => s.Copy()).ToList();
            return copy;
        }
    }

    public sealed class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile sharedProfile;
        [NonSerialized] PostProcessProfile m_Profile;

        /// <summary>The volume's own copy of sharedProfile (an empty profile if none), made on first use, as Unity does.</summary>
        public PostProcessProfile profile
        {
            get => m_Profile ??= sharedProfile != null ? sharedProfile.Copy() : ScriptableObject.CreateInstance<PostProcessProfile>();
            set => m_Profile = value;
        }
    }
}
