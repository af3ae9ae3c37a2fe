/*
 * Loads the player's saved preferences once and pushes each one into the live engine state: audio
 * mixer volumes, screen mode and resolution, and quality settings. Each setter first writes its
 * value into the shared Preferences object and then, where the engine has a matching control,
 * applies it straight away. Ambient occlusion, bloom, chunk view distance and the networking
 * fields are only stored. Nothing reaches disk until SavePreferencesToDisc is called. Initialize
 * must run before any setter, because every setter uses Preferences and the volume setters also
 * use _audioManager.
 */
using VelteTo.Attributes;
using VelteTo.Utility;
using UnityEngine;

namespace VelteTo.Managers {
    [UnitySingleton(UnitySingletonAttribute.Type.LoadedFromResources)]
    public class PreferencesManager : UnitySingleton<PreferencesManager> {
        private AudioManager _audioManager;

        public Resolution[] SupportedResolutions { get; private set; }
        public PlayerPreferences Preferences { get; private set; }

        /// <summary>
        /// Maps a 0 to 1 slider value to mixer decibels through a square root, so 1 gives 0 dB,
        /// 0.25 gives (1 - 0.5) * -80 = -40 dB and 0 gives -80 dB; the formula assumes inputs stay
        /// within 0 to 1.
        /// </summary>
        private float FixVolumeRange(float volume) => (1f - Mathf.Sqrt(volume)) * -80f;

        /**
          * This function is called exactly once when the game starts and should setup all kinds of variables/do stuff that only needs to be done once
          */
        public override void Initialize() {
            SupportedResolutions = Screen.resolutions;

            Preferences = PlayerPreferences.LoadFromDisc();

            // Must be assigned before the three volume setters below, since each of them goes
            // through it to reach its mixer.
            _audioManager = AudioManager.Instance;
            SetSfxVolume(Preferences.SfxVolume);
            SetMusicVolume(Preferences.MusicVolume);
            SetMainVolume(Preferences.MainVolume);

            SetFullScreenMode(Preferences.FullScreenMode);
            SetAntiAliasing(Preferences.AntiAliasing);
            SetResolution(Preferences.ResolutionWidth, Preferences.ResolutionHeight, Preferences.ResolutionRefreshRate);
            SetIsVSyncEnabled(Preferences.IsVsyncEnabled);

            SetIsAnisotropicFilteringEnabled(Preferences.IsAnisotropicFilteringEnabled);
            SetIsAmbientOcclusionEnabled(Preferences.IsAmbientOcclusionEnabled);
            SetIsBloomEnabled(Preferences.IsBloomEnabled);
            SetIsShadowsEnabled(Preferences.IsShadowsEnabled);
            SetShadowResolution(Preferences.ShadowResolution);
            SetShadowDistance(Preferences.ShadowDistance);
            SetChunkViewDistance(Preferences.ChunkViewDistance);
        }

        public void SavePreferencesToDisc() {
            Preferences.SaveToDisc();
        }

        public void SetSfxVolume(float val) {
            Preferences.SfxVolume = val;
            // The string names an exposed parameter on the mixer, so it must match that mixer's
            // parameter name exactly; the same holds for MusicVolume and MainVolume below.
            _audioManager.SfxAudioMixerGroup.audioMixer.SetFloat("SfxVolume", FixVolumeRange(val));
        }

        public void SetMusicVolume(float val) {
            Preferences.MusicVolume = val;
            _audioManager.MusicAudioMixerGroup.audioMixer.SetFloat("MusicVolume", FixVolumeRange(val));
        }

        public void SetMainVolume(float val) {
            Preferences.MainVolume = val;
            _audioManager.MainAudioMixerGroup.audioMixer.SetFloat("MainVolume", FixVolumeRange(val));
        }

        public void SetResolution(int width, int height, int refreshRate) {
            Preferences.ResolutionWidth = width;
            Preferences.ResolutionHeight = height;
            Preferences.ResolutionRefreshRate = refreshRate;
            // Reuses the full screen mode already held in Preferences, so changing the resolution
            // keeps the current window mode.
            Screen.SetResolution(width, height, Preferences.FullScreenMode, refreshRate);
        }

        public void SetFullScreenMode(FullScreenMode val) {
            Preferences.FullScreenMode = val;
            Screen.fullScreenMode = val;
        }

        public void SetAntiAliasing(int val) {
            Preferences.AntiAliasing = val;
            QualitySettings.antiAliasing = val;
        }

        public void SetIsVSyncEnabled(bool val) {
            Preferences.IsVsyncEnabled = val;
            // A vSyncCount of 1 waits for every vertical blank; 0 turns syncing off.
            QualitySettings.vSyncCount = val ? 1 : 0;
        }

        public void SetIsAnisotropicFilteringEnabled(bool val) {
            Preferences.IsAnisotropicFilteringEnabled = val;
            QualitySettings.anisotropicFiltering = val ? AnisotropicFiltering.Enable : AnisotropicFiltering.Disable;
        }

        public void SetIsAmbientOcclusionEnabled(bool val) {
            Preferences.IsAmbientOcclusionEnabled = val;
        }

        public void SetIsBloomEnabled(bool val) {
            Preferences.IsBloomEnabled = val;
        }

        public void SetIsShadowsEnabled(bool val) {
            Preferences.IsShadowsEnabled = val;
            // Turning shadows on always selects ShadowQuality.All, covering both hard and soft
            // shadows.
            QualitySettings.shadows = val ? ShadowQuality.All : ShadowQuality.Disable;
        }

        public void SetShadowResolution(ShadowResolution shadowResolution) {
            Preferences.ShadowResolution = shadowResolution;
            QualitySettings.shadowResolution = shadowResolution;
        }

        public void SetShadowDistance(float distance) {
            Preferences.ShadowDistance = distance;
            QualitySettings.shadowDistance = distance;
        }

        public void SetChunkViewDistance(int chunkViewDistance) {
            // Only stored here, so whatever uses the chunk view distance has to read it from
            // Preferences.
            Preferences.ChunkViewDistance = chunkViewDistance;
        }

        //NETWORKING
        public void SetIsUsernameRemembered(bool val) {
            Preferences.IsUsernameRemembered = val;
            // Turning remembering off also empties the stored username, so a later save does not
            // keep it.
            if (!val) {
                Preferences.RememberedUsername = string.Empty;
            }
        }

        public void SetIsServerAddressRemembered(bool val) {
            Preferences.IsServerAddressRemembered = val;
            // Same rule as for the username: switching this off clears the saved address.
            if (!val) {
                Preferences.RememberedServerAddress = string.Empty;
            }
        }

        public void SetRememberedUsername(string val) {
            // Stores the value whatever IsUsernameRemembered is; only the toggle itself clears it.
            Preferences.RememberedUsername = val;
        }

        public void SetRememberedServerAddress(string val) {
            Preferences.RememberedServerAddress = val;
        }
    }
}
