/*
 * Keeps the bloom and ambient occlusion layers of the attached PostProcessVolume matched to the
 * stored preferences. Start fetches the volume. Each Update waits until a PreferencesManager
 * singleton exists and then looks up both layer settings in the profile once. Every later frame
 * copies the two enabled flags across, so copying starts on the frame after the manager is found.
 */
using VelteTo.Managers;
using VelteTo.Utility;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace VelteTo.UI
{
    public class PostProcessPreferencesComponent : MonoBehaviour
    {
        PreferencesManager _prefsManager;
        PostProcessVolume _postProcessVolume;

        Bloom _bloomLayer;
        AmbientOcclusion _ambientOcclusionLayer;

        void Start()
        {
            _postProcessVolume = gameObject.GetComponent<PostProcessVolume>();
        }

        void Update()
        {
            // A non-null _prefsManager also marks that both layers have been fetched, so the
            // profile lookup runs only once.
            if (_prefsManager == null)
            {
                if (UnitySingleton<PreferencesManager>.InstanceExists)
                {
                    _prefsManager = UnitySingleton<PreferencesManager>.Instance;
                    PostProcessProfile profile = _postProcessVolume.profile;
                    profile.TryGetSettings(out _bloomLayer);
                    profile.TryGetSettings(out _ambientOcclusionLayer);
                }
            }
            else
            {
                // Written every frame, so a changed preference takes effect on the next Update
                // without any event.
                _bloomLayer.enabled.value = _prefsManager.Preferences.IsBloomEnabled;
                _ambientOcclusionLayer.enabled.value = _prefsManager.Preferences.IsAmbientOcclusionEnabled;
            }
        }
    }
}
