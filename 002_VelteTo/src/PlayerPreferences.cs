/*
 * Holds audio volumes, display and graphics options, and the login form's remembered values, and
 * moves them to and from Unity's PlayerPrefs. LoadFromDisc builds a new instance, reading each key
 * with its Default constant as the fallback. SaveToDisc writes every property back under the same
 * key and then flushes. The key strings in the two methods must match one for one, or a saved
 * value is never read back. Booleans are stored as 1 or 0, and enums as their integer values.
 */
using UnityEngine;

namespace VelteTo {
    public class PlayerPreferences {
        public const float DefaultSfxVolume = 0.75f;
        public float SfxVolume { get; set; }
        
        public const float DefaultMusicVolume = 0.75f;
        public float MusicVolume { get; set; }

        public const float DefaultMainVolume = 1.0f;
        public float MainVolume { get; set; }

        public const FullScreenMode DefaultFullScreenMode = FullScreenMode.Windowed;
        public FullScreenMode FullScreenMode { get; set; }

        public const int DefaultAntiAliasing = 8;
        public int AntiAliasing { get; set; }

        /// <summary>
        /// The resolution has no Default constant; when nothing is saved, loading falls back to
        /// Screen.currentResolution's width, height and refresh rate.
        /// </summary>
        public int ResolutionWidth { get; set; }
        public int ResolutionHeight { get; set; }
        public int ResolutionRefreshRate { get; set; }

        public const bool DefaultIsVsyncEnabled = false;
        public bool IsVsyncEnabled { get; set; }

        public const bool DefaultIsAnisotropicFilteringEnabled = true;
        public bool IsAnisotropicFilteringEnabled { get; set; }

        public const bool DefaultIsAmbientOcclusionEnabled = true;
        public bool IsAmbientOcclusionEnabled { get; set; }

        public const bool DefaultIsBloomEnabled = true;
        public bool IsBloomEnabled { get; set; }

        public const bool DefaultIsShadowsEnabled = true;
        public bool IsShadowsEnabled { get; set; }

        public const ShadowResolution DefaultShadowResolution = ShadowResolution.VeryHigh;
        public ShadowResolution ShadowResolution { get; set; }

        /// <summary>
        /// Written as the integer literal 200 but held as the float 200f, and loaded and saved with
        /// GetFloat and SetFloat.
        /// </summary>
        public const float DefaultShadowDistance = 200;
        public float ShadowDistance { get; set; }

        public const int DefaultChunkViewDistance = 3;
        public int ChunkViewDistance { get; set; }

        public const bool DefaultIsUsernameRemembered = true;
        public bool IsUsernameRemembered { get; set; }

        public const bool DefaultIsServerAddressRemembered = true;
        public bool IsServerAddressRemembered { get; set; }

        /// <summary>
        /// These have no Default constants; loading reads them without a supplied fallback.
        /// </summary>
        public string RememberedUsername { get; set; }
        public string RememberedServerAddress { get; set; }

        /// <summary>
        /// Any non-zero stored int reads as true for the flags, so both 1 and 5 enable a setting.
        /// With nothing saved for IsVsyncEnabled the fallback is 0, giving false; for
        /// IsBloomEnabled the fallback is 1, giving true.
        /// </summary>
        public static PlayerPreferences LoadFromDisc() {
            return new PlayerPreferences {
                SfxVolume = PlayerPrefs.GetFloat("SfxVolume", DefaultSfxVolume),
                MusicVolume = PlayerPrefs.GetFloat("MusicVolume", DefaultMusicVolume),
                MainVolume = PlayerPrefs.GetFloat("MainVolume", DefaultMainVolume),
                FullScreenMode = (FullScreenMode)PlayerPrefs.GetInt("FullScreenMode", (int)DefaultFullScreenMode),
                AntiAliasing = PlayerPrefs.GetInt("AntiAliasing", DefaultAntiAliasing),
                ResolutionWidth = PlayerPrefs.GetInt("ResolutionWidth", Screen.currentResolution.width),
                ResolutionHeight = PlayerPrefs.GetInt("ResolutionHeight", Screen.currentResolution.height),
                ResolutionRefreshRate = PlayerPrefs.GetInt("ResolutionRefreshRate", Screen.currentResolution.refreshRate),
                IsVsyncEnabled = PlayerPrefs.GetInt("IsVsyncEnabled", DefaultIsVsyncEnabled ? 1 : 0) != 0,
                IsAnisotropicFilteringEnabled = PlayerPrefs.GetInt("IsAnisotropicFilteringEnabled", DefaultIsAnisotropicFilteringEnabled ? 1 : 0) != 0,
                IsAmbientOcclusionEnabled = PlayerPrefs.GetInt("IsAmbientOcclusionEnabled", DefaultIsAmbientOcclusionEnabled ? 1 : 0) != 0,
                IsBloomEnabled = PlayerPrefs.GetInt("IsBloomEnabled", DefaultIsBloomEnabled ? 1 : 0) != 0,
                IsShadowsEnabled = PlayerPrefs.GetInt("IsShadowsEnabled", DefaultIsShadowsEnabled ? 1 : 0) != 0,
                ShadowResolution = (ShadowResolution)PlayerPrefs.GetInt("ShadowResolution", (int)DefaultShadowResolution),
                ShadowDistance = PlayerPrefs.GetFloat("ShadowDistance", DefaultShadowDistance),
                ChunkViewDistance = PlayerPrefs.GetInt("ChunkViewDistance", DefaultChunkViewDistance),
                IsUsernameRemembered = PlayerPrefs.GetInt("IsUsernameRemembered", DefaultIsUsernameRemembered ? 1 : 0) != 0,
                IsServerAddressRemembered = PlayerPrefs.GetInt("IsServerAddressRemembered", DefaultIsServerAddressRemembered ? 1 : 0) != 0,
                RememberedUsername = PlayerPrefs.GetString("RememberedUsername"),
                RememberedServerAddress = PlayerPrefs.GetString("RememberedServerAddress")
            };
        }

        /// <summary>
        /// Writes every setting, including the remembered username and server address whatever the
        /// two IsRemembered flags say. It then calls PlayerPrefs.Save so the values reach storage
        /// now rather than when Unity next writes them.
        /// </summary>
        public void SaveToDisc() {
            PlayerPrefs.SetFloat("SfxVolume", SfxVolume);
            PlayerPrefs.SetFloat("MusicVolume", MusicVolume);
            PlayerPrefs.SetFloat("MainVolume", MainVolume);
            PlayerPrefs.SetInt("FullScreenMode", (int)FullScreenMode);
            PlayerPrefs.SetInt("AntiAliasing", AntiAliasing);
            PlayerPrefs.SetInt("ResolutionWidth", ResolutionWidth);
            PlayerPrefs.SetInt("ResolutionHeight", ResolutionHeight);
            PlayerPrefs.SetInt("ResolutionRefreshRate", ResolutionRefreshRate);
            PlayerPrefs.SetInt("IsVsyncEnabled", IsVsyncEnabled ? 1 : 0);
            PlayerPrefs.SetInt("IsAnisotropicFilteringEnabled", IsAnisotropicFilteringEnabled ? 1 : 0);
            PlayerPrefs.SetInt("IsAmbientOcclusionEnabled", IsAmbientOcclusionEnabled ? 1 : 0);
            PlayerPrefs.SetInt("IsBloomEnabled", IsBloomEnabled ? 1 : 0);
            PlayerPrefs.SetInt("IsShadowsEnabled", IsShadowsEnabled ? 1 : 0);
            PlayerPrefs.SetInt("ShadowResolution", (int)ShadowResolution);
            PlayerPrefs.SetFloat("ShadowDistance", ShadowDistance);
            PlayerPrefs.SetInt("ChunkViewDistance", ChunkViewDistance);
            PlayerPrefs.SetInt("IsUsernameRemembered", IsUsernameRemembered ? 1 : 0);
            PlayerPrefs.SetInt("IsServerAddressRemembered", IsServerAddressRemembered ? 1 : 0);
            PlayerPrefs.SetString("RememberedUsername", RememberedUsername);
            PlayerPrefs.SetString("RememberedServerAddress", RememberedServerAddress);
            PlayerPrefs.Save();
        }
    }
}
