/*
 * Binds the options window's sliders, dropdowns and toggles to the shared PreferencesManager. Open
 * first copies the supported resolutions, then InitializeControls runs once per component: it
 * loads each control from the stored preferences or the current screen and quality settings, then
 * adds a listener that forwards each later change to the matching PreferencesManager setter.
 * Update keeps the shadow controls usable only while shadows are on. CloseRequest copies the
 * volume sliders into the preferences, asks the manager to save them to disc and closes the
 * window.
 */
using System.Linq;
using VelteTo.Managers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace VelteTo.UI {
    public class OptionsWindowUIComponent : WindowUIComponent {
        [Header("Audio")]
        [SerializeField] private Slider _sfxVolumeSlider;
        [SerializeField] private Slider _musicVolumeSlider;
        [SerializeField] private Slider _mainVolumeSlider;

        [Header("Graphics")]
        [SerializeField] private TMPro.TMP_Dropdown _resolutionDropdown;
        [SerializeField] private TMPro.TMP_Dropdown _fullscreenModeDropdown;
        [SerializeField] private TMPro.TMP_Dropdown _aaDropdown;
        [SerializeField] private TMPro.TMP_Dropdown _shadowQualityDropdown;

        [SerializeField] private Toggle _vsyncToggle;
        [SerializeField] private Toggle _anisotropicToggle;
        [SerializeField] private Toggle _aoToggle;
        [SerializeField] private Toggle _bloomToggle;
        [SerializeField] private Toggle _shadowToggle;
        [SerializeField] private Slider _shadowDistanceSlider;
        [SerializeField] private Slider _chunkViewDistanceSlider;

        [Header("MainMenu")]
        [SerializeField] private GameObject _mainMenuOptionsPanel;
        [SerializeField] private Toggle _rememberUsernameToggle;
        [SerializeField] private Toggle _rememberServerAddressToggle;

        /// <summary>
        /// Set at the end of InitializeControls so listeners are added only once; adding them a
        /// second time would make each change call its setter twice.
        /// </summary>
        private bool _isInitialized = false;
        private PreferencesManager _prefsManager;
        /// <summary>
        /// Kept in step with the resolution dropdown's options, so a dropdown index picks the
        /// Resolution at the same position; refilled from PreferencesManager on each Open.
        /// </summary>
        private System.Collections.Generic.List<Resolution> _resolutions = new();

        /// <summary>
        /// Runs every frame, so the shadow distance slider and shadow quality dropdown follow the
        /// shadow toggle, including changes made by clicking it.
        /// </summary>
        private void Update() {
            _shadowDistanceSlider.interactable = _shadowToggle.isOn;
            _shadowQualityDropdown.interactable = _shadowToggle.isOn;
        }

        private void InitializeControls() {
            if (_isInitialized) {
                return;
            }

            _prefsManager = VelteTo.Managers.PreferencesManager.Instance;

            PlayerPreferences prefs = _prefsManager.Preferences;

            // Each control's value is set before its listener is added, so loading the stored
            // value does not call back into the setter.
            _sfxVolumeSlider.value = prefs.SfxVolume;
            _musicVolumeSlider.value = prefs.MusicVolume;
            _mainVolumeSlider.value = prefs.MainVolume;
            _sfxVolumeSlider.onValueChanged.AddListener((val) => {
                _prefsManager.SetSfxVolume(val);
            });
            _musicVolumeSlider.onValueChanged.AddListener((val) => {
                _prefsManager.SetMusicVolume(val);
            });
            _mainVolumeSlider.onValueChanged.AddListener((val) => {
                _prefsManager.SetMainVolume(val);
            });

            // Fills the dropdown and selects the current resolution before the listener exists;
            // the bound check ignores any index with no matching Resolution entry.
            RefreshResolutionDropdown();
            _resolutionDropdown.onValueChanged.AddListener((val) => {
                if (val < _resolutions.Count) {
                    Resolution res = _resolutions[val];
                    _prefsManager.SetResolution(res.width, res.height, res.refreshRate);
                }
            });

            // The dropdown index is the FullScreenMode's integer value, so the options are
            // expected in the enum's order.
            _fullscreenModeDropdown.value = (int)Screen.fullScreenMode;
            _fullscreenModeDropdown.onValueChanged.AddListener((val) => {
                FullScreenMode fsMode = (FullScreenMode)val;
                // A choice of MaximizedWindow is stored as Windowed instead.
                if (fsMode == FullScreenMode.MaximizedWindow) {
                    fsMode = FullScreenMode.Windowed;
                }
                _prefsManager.SetFullScreenMode(fsMode);
            });

            // Captured so the extra Other option can restore a sample count that matches none of
            // 0, 2, 4 and 8; for example, a count of 16 adds the option Other (16) and selects it.
            int customAntiAliasing = QualitySettings.antiAliasing;
            // Maps the sample count to a dropdown index: 0 to 0, 2 to 1, 4 to 2 and 8 to 3.
            if (QualitySettings.antiAliasing == 0) {
                _aaDropdown.value = 0;
            } else if (QualitySettings.antiAliasing == 2) { // x2
                _aaDropdown.value = 1;
            } else if (QualitySettings.antiAliasing == 4) { // x4
                _aaDropdown.value = 2;
            } else if (QualitySettings.antiAliasing == 8) { // x8
                _aaDropdown.value = 3;
            } else {
                // Non default AA count, add a custom option
                _aaDropdown.options.Add(new TMPro.TMP_Dropdown.OptionData {
                    text = $"Other ({QualitySettings.antiAliasing})",
                    image = null
                });
                _aaDropdown.value = _aaDropdown.options.Count - 1;
            }
            _aaDropdown.onValueChanged.AddListener((val) => {
                // Reverse mapping; index 0 and any index not listed give 0, and index 4 is the
                // added Other entry, which restores the captured count.
                int aa = 0;
                if (val == 1) { // x2
                    aa = 2;
                } else if (val == 2) { // x4
                    aa = 4;
                } else if (val == 3) { // x8
                    aa = 8;
                } else if (val == 4) { // Other
                    aa = customAntiAliasing;
                }
                _prefsManager.SetAntiAliasing(aa);
            });

            _vsyncToggle.isOn = _prefsManager.Preferences.IsVsyncEnabled;
            _vsyncToggle.onValueChanged.AddListener((val) => {
                _prefsManager.SetIsVSyncEnabled(val);
            });

            _anisotropicToggle.isOn = _prefsManager.Preferences.IsAnisotropicFilteringEnabled;
            _anisotropicToggle.onValueChanged.AddListener((val) => {
                _prefsManager.SetIsAnisotropicFilteringEnabled(val);
            });

            _aoToggle.isOn = _prefsManager.Preferences.IsAmbientOcclusionEnabled;
            _aoToggle.onValueChanged.AddListener((val) => {
                _prefsManager.SetIsAmbientOcclusionEnabled(val);
            });

            _bloomToggle.isOn = _prefsManager.Preferences.IsBloomEnabled;
            _bloomToggle.onValueChanged.AddListener((val) => {
                _prefsManager.SetIsBloomEnabled(val);
            });

            _shadowToggle.isOn = _prefsManager.Preferences.IsShadowsEnabled;
            _shadowToggle.onValueChanged.AddListener((val) => {
                _prefsManager.SetIsShadowsEnabled(val);
            });

            _shadowQualityDropdown.value = (int)_prefsManager.Preferences.ShadowResolution;
            _shadowQualityDropdown.onValueChanged.AddListener((val) => {
                _prefsManager.SetShadowResolution((ShadowResolution)val);
            });

            // The slider works in steps of 20 units: a stored distance of 100 shows as 5, and
            // moving the slider to 6 stores 120. A distance that is not a multiple of 20 is
            // rounded for display, so 150 gives 7.5, which shows as 8.
            _shadowDistanceSlider.value = Mathf.Round(_prefsManager.Preferences.ShadowDistance / 20f);
            _shadowDistanceSlider.onValueChanged.AddListener((val) => {
                _prefsManager.SetShadowDistance(val * 20f);
            });

            _chunkViewDistanceSlider.value = _prefsManager.Preferences.ChunkViewDistance;
            _chunkViewDistanceSlider.onValueChanged.AddListener((val) => {
                // The slider value is truncated to an int, so a fractional value such as 7.9
                // stores 7.
                _prefsManager.SetChunkViewDistance((int)val);
            });

            // Also applied here, so the shadow controls have the right state before the first
            // Update.
            _shadowDistanceSlider.interactable = _shadowToggle.isOn;
            _shadowQualityDropdown.interactable = _shadowToggle.isOn;

            // The remember-username and remember-server-address toggles are shown and wired only
            // if the first initialization happens in the menu scene; the panel's visibility is set
            // once and is not checked again on later opens.
            if (VelteTo.Managers.SceneManager.Instance.IsInMenuScene()) {
                _mainMenuOptionsPanel.SetActive(true);
                _rememberUsernameToggle.isOn = _prefsManager.Preferences.IsUsernameRemembered;
                _rememberUsernameToggle.onValueChanged.AddListener((val) => {
                    _prefsManager.SetIsUsernameRemembered(val);
                });
                _rememberServerAddressToggle.isOn = _prefsManager.Preferences.IsServerAddressRemembered;
                _rememberServerAddressToggle.onValueChanged.AddListener((val) => {
                    _prefsManager.SetIsServerAddressRemembered(val);
                });
            } else {
                _mainMenuOptionsPanel.SetActive(false);
            }

            _isInitialized = true;
        }

        /// <summary>
        /// Rebuilds the options from _resolutions and selects the entry whose size matches the
        /// window. In fullscreen the refresh rate must also match the current display's. When
        /// several entries match, the last one wins because the loop keeps going. If none matches,
        /// the current display resolution is appended both as an option and to _resolutions, so
        /// indexes stay aligned for the dropdown listener.
        /// </summary>
        private void RefreshResolutionDropdown() {
            bool wasFound = false;
            _resolutionDropdown.options.Clear();
            for (int i = 0; i < _resolutions.Count; i++) {
                Resolution res = _resolutions[i];
                string option = $"{res.width} x {res.height} ({res.refreshRate} hz)";
                _resolutionDropdown.options.Add(new TMPro.TMP_Dropdown.OptionData {
                    text = option,
                    image = null
                });
                if (res.width == Screen.width && res.height == Screen.height) {
                    if (Screen.fullScreen && res.refreshRate != Screen.currentResolution.refreshRate) {
                        continue;
                    }
                    _resolutionDropdown.value = i;
                    wasFound = true;
                }
            }
            if (!wasFound) {
                Debug.LogWarning("Resolution not found? Adding custom option to dropdown...");
                string option = $"{Screen.currentResolution.width} x {Screen.currentResolution.height} ({Screen.currentResolution.refreshRate} hz)";
                _resolutionDropdown.options.Add(new TMPro.TMP_Dropdown.OptionData {
                    text = option,
                    image = null
                });
                _resolutionDropdown.value = _resolutionDropdown.options.Count - 1;
                _resolutions.Add(new Resolution {
                    width = Screen.currentResolution.width,
                    height = Screen.currentResolution.height,
                    refreshRate = Screen.currentResolution.refreshRate
                });
            }
        }

        /// <summary>
        /// Copies only the three volume sliders into the preferences; the other controls pass their
        /// values to the manager as they change.
        /// </summary>
        private void SaveControls() {
            PlayerPreferences prefs = _prefsManager.Preferences;
            prefs.SfxVolume = _sfxVolumeSlider.value;
            prefs.MusicVolume = _musicVolumeSlider.value;
            prefs.MainVolume = _mainVolumeSlider.value;
        }

        #region WindowUIComponent
        /// <summary>
        /// Volumes are written into the preferences before saving to disc, so the saved data has
        /// the final slider values.
        /// </summary>
        public override void CloseRequest() {
            SaveControls();
            _prefsManager.SavePreferencesToDisc();

            base.Close();
        }

        public override void OnDrop(PointerEventData eventData) {
        }

        public override void Open() {
            // ToList gives this window its own list, which RefreshResolutionDropdown may append a
            // custom entry to.
            _resolutions = VelteTo.Managers.PreferencesManager.Instance.SupportedResolutions.ToList();
            InitializeControls();
            base.Open();
        }
        #endregion
    }
}
