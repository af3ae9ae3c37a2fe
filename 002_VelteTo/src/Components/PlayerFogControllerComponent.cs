/*
 * Moves the scene's fog particles and color-grading post-processing toward the ambience of the
 * zone the local player is in. Init must be called first: it finds the particle system on this
 * object, gets the color grading settings from the world's post-process volume, and listens for
 * zone changes. A zone change looks up the zone's ambience, switches fog emission at once, and
 * starts a timed blend that Update carries out over 15 seconds. The first zone after start is
 * applied instantly.
 */
using System;
using Galrevia.World.Data;
using Galrevia.World.Resources;
using VelteTo.Events;
using VelteTo.Managers;
using VelteTo.Utility;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace VelteTo.Components {
    public class PlayerFogControllerComponent : MonoBehaviour {
        private float _lerpDuration = 15f;

        private PostProcessVolume _postProcessVolume;
        private ColorGrading _colorGrading;
        private ParticleSystem _fogParticles;

        /// <summary>
        /// Stays null until a zone with a value arrives, and Update does nothing while it is null.
        /// </summary>
        private Ambience _currentAmbience;
        private bool _isLerping;
        private bool _isInstantLerp;
        private float _lerpBeginTime;

        private Guid _localPlayerZoneChangedEventListenerGuid;

        #region Private Methods

        /// <summary>
        /// With no zone, fog emission is turned off but _currentAmbience is kept, so the blend that
        /// follows goes toward the previous ambience's colors.
        /// </summary>
        private void SetZone(ZoneData.ZoneDataEntry? zone, bool isInstant) {
            if (_fogParticles == null) {
                Debug.LogWarning("[SetZone] _fogParticles was null");
                return;
            }

            var emission = _fogParticles.emission;
            if (zone.HasValue) {
                _currentAmbience = UnitySingleton<ResourceManager>.Instance.Resources.GetAmbience(zone.Value.AmbienceId);
                emission.enabled = _currentAmbience.isFogEnabled;
                emission.rateOverTime = new ParticleSystem.MinMaxCurve(_currentAmbience.fogRateOverTime);
            }
            else {
                emission.enabled = false;
                emission.rateOverTime = new ParticleSystem.MinMaxCurve(0f);
            }

            _lerpBeginTime = Time.time;
            _isLerping = true;
            _isInstantLerp = isInstant;
        }

        #endregion

        #region Unity Functions

        private void Update() {
            if (_currentAmbience == null || !_isLerping) {
                return;
            }

            // For example, 7.5 seconds into the 15-second blend, t is 0.5. Once t reaches 1 this
            // is the last blending frame.
            var t = (Time.time - _lerpBeginTime) / _lerpDuration;
            if (_isInstantLerp) {
                t = 1f;
                _isLerping = false;
            }
            
            if (t >= 1f) {
                _isLerping = false;
            }
            
            // fog
            if (_fogParticles != null) {
                var main = _fogParticles.main;
                var lerpedColor = Color.Lerp(main.startColor.color, _currentAmbience.fogStartColor, t);
                main.startColor = new ParticleSystem.MinMaxGradient(lerpedColor);
            }
            
            // color grading
            LerpColorGradingValue(_colorGrading.brightness, _currentAmbience.brightness, t);
            LerpColorGradingValue(_colorGrading.saturation, _currentAmbience.saturation, t);
            LerpColorGradingValue(_colorGrading.contrast, _currentAmbience.contrast, t);
            LerpColorGradingValue(_colorGrading.mixerRedOutRedIn, _currentAmbience.redOutRedIn, t);
            LerpColorGradingValue(_colorGrading.mixerRedOutGreenIn, _currentAmbience.redOutGreenIn, t);
            LerpColorGradingValue(_colorGrading.mixerRedOutBlueIn, _currentAmbience.redOutBlueIn, t);
            LerpColorGradingValue(_colorGrading.mixerGreenOutRedIn, _currentAmbience.greenOutRedIn, t);
            LerpColorGradingValue(_colorGrading.mixerGreenOutGreenIn, _currentAmbience.greenOutGreenIn, t);
            LerpColorGradingValue(_colorGrading.mixerGreenOutBlueIn, _currentAmbience.greenOutBlueIn, t);
            LerpColorGradingValue(_colorGrading.mixerBlueOutRedIn, _currentAmbience.blueOutRedIn, t);
            LerpColorGradingValue(_colorGrading.mixerBlueOutGreenIn, _currentAmbience.blueOutGreenIn, t);
            LerpColorGradingValue(_colorGrading.mixerBlueOutBlueIn, _currentAmbience.blueOutBlueIn, t);
        }
        
        /// <summary>
        /// Each frame blends from the current value rather than from the value at the start, so the
        /// value approaches the target faster than a straight line would and equals it once t
        /// reaches 1. Going from 0 toward 1 at t 0.5 gives 0.5. The override is switched off when
        /// the value is exactly zero.
        /// </summary>
        private void LerpColorGradingValue(ParameterOverride<float> parameter, float target, float t) {
            parameter.value = Mathf.Lerp(parameter.value, target, t);
            parameter.overrideState = parameter.value != 0f;
        }

        private void OnDestroy() {
            if (UnitySingleton<EventManager>.InstanceExists) {
                UnitySingleton<EventManager>.Instance.RemoveEventListener<LocalPlayerZoneChangedEvent>(_localPlayerZoneChangedEventListenerGuid);
            }
        }
        
        /// <summary>
        /// An instant blend is used only when no ambience has been set yet, so the first zone does
        /// not fade in.
        /// </summary>
        public void OnLocalPlayerZoneChanged(LocalPlayerZoneChangedEvent ev) {
            var zone = UnitySingleton<ResourceManager>.Instance.GetZoneFromId(ev.ZoneId);
            var isInstant = _currentAmbience == null;
            SetZone(zone, isInstant);
        }

        public void Init() {
            _fogParticles = this.gameObject.GetComponent<ParticleSystem>();
            _postProcessVolume = UnitySingleton<WorldManager>.Instance.PostProcessVolume;
            _postProcessVolume.profile.TryGetSettings(out _colorGrading);
            _localPlayerZoneChangedEventListenerGuid = UnitySingleton<EventManager>.Instance.AddEventListener<LocalPlayerZoneChangedEvent>(OnLocalPlayerZoneChanged);
        }

        #endregion
    }
}
