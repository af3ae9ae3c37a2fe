using System;
using DG.Tweening;
using VelteTo.Attributes;
using VelteTo.Events;
using VelteTo.Utility;
using UnityEngine;
using UnityEngine.Audio;

namespace VelteTo.Managers
{
    [UnitySingleton(UnitySingletonAttribute.Type.ExistsInScene, true, "AudioManager")]
    public class AudioManager : UnitySingleton<AudioManager>
    {
        [SerializeField]
        private AudioSource _bgmSourceA;
        [SerializeField]
        private AudioSource _bgmSourceB;
        
        [SerializeField]
        private AudioMixerGroup _sfxAudioMixerGroup;
        public AudioMixerGroup SfxAudioMixerGroup => _sfxAudioMixerGroup;
        
        [SerializeField]
        private AudioMixerGroup _musicAudioMixerGroup;
        public AudioMixerGroup MusicAudioMixerGroup => _musicAudioMixerGroup;
        
        [SerializeField]
        private AudioMixerGroup _mainAudioMixerGroup;
        public AudioMixerGroup MainAudioMixerGroup => _mainAudioMixerGroup;

        private const float MusicTrackAudioSourceVolume = 0.6f;
        private const float MusicTrackFadeInDurationSeconds = 8.0f;
        private const float MusicTrackFadeOutDurationSeconds = 4.0f;

        private ResourceManager _resourceManager;
        private AudioSource _bgmSourceCurrent;
        private byte _musicTrackIdCurrent;
        private bool _isFadingOutTrack;

        private Guid _localPlayerZoneChangedEventListenerGuid;

        void Update()
        {
            // Fade to the next looping track if we're not already, and the current track is almost over
            if (_bgmSourceCurrent != null && !_isFadingOutTrack && (_bgmSourceCurrent.clip.length - _bgmSourceCurrent.time <= 5.0))
            {
                _isFadingOutTrack = true;
                _bgmSourceCurrent.DOFade(0.0f, 4.9f).OnComplete(() =>
                {
                    // We are looping, so the new track is the same track: clear the flags and start it again, which fades it up right after this fades out.
                    _isFadingOutTrack = false;
                    _bgmSourceCurrent = null;
                    StartBackgroundMusic(_musicTrackIdCurrent);
                });
            }
        }
    
        public override void Initialize()
        {
            _resourceManager = UnitySingleton<ResourceManager>.Instance;
            
            // Listen for the local player changing zones, so we can play new music
            _localPlayerZoneChangedEventListenerGuid = UnitySingleton<EventManager>.Instance.AddEventListener<LocalPlayerZoneChangedEvent>(OnLocalPlayerZoneChanged);
        }
    
        private void OnDestroy()
        {
            // Removal is skipped when the manager no longer exists.
            if (UnitySingleton<EventManager>.InstanceExists)
            {
                UnitySingleton<EventManager>.Instance.RemoveEventListener<LocalPlayerZoneChangedEvent>(_localPlayerZoneChangedEventListenerGuid);
            }
        }

        public void OnLocalPlayerZoneChanged(LocalPlayerZoneChangedEvent e)
        {
            var zone = _resourceManager.GetZoneFromId(e.ZoneId);
            if (zone == null)
            {
                return;
            }

            // Already playing music from this zone
            if (_musicTrackIdCurrent == zone.Value.MusicTrackId)
            {
                return;
            }
            
            StartBackgroundMusic(zone.Value.MusicTrackId);
        }

        public void StartBackgroundMusic(byte musicTrackId)
        {
            _musicTrackIdCurrent = musicTrackId;
            var musicTrack = _resourceManager.GetMusicTrack(musicTrackId);
            if (musicTrack == null)
            {
                return;
            }

            // No background music is currently playing, so jump right in
            if (_bgmSourceCurrent == null)
            {
                _bgmSourceA.volume = 0.0f;
                _bgmSourceA.clip = musicTrack;
                _bgmSourceA.Play();
                
                _bgmSourceA.DOKill();
                _bgmSourceA.DOFade(MusicTrackAudioSourceVolume, MusicTrackFadeInDurationSeconds);
                
                _bgmSourceCurrent = _bgmSourceA;
            }
            
            // A is currently playing music, so fade it out and begin playing music in B
            else if (_bgmSourceCurrent == _bgmSourceA)
            {
                _bgmSourceA.DOKill(complete: true);
                _bgmSourceA.DOFade(0.0f, MusicTrackFadeOutDurationSeconds).OnComplete(() =>
                {
                    _bgmSourceA.Stop();
                });
                
                _bgmSourceB.volume = 0.0f;
                _bgmSourceB.clip = musicTrack;
                _bgmSourceB.Play();
                
                _bgmSourceB.DOKill();
                _bgmSourceB.DOFade(MusicTrackAudioSourceVolume, MusicTrackFadeInDurationSeconds);
                
                _bgmSourceCurrent = _bgmSourceB;
            }
            
            // B is currently playing music, so fade it out and begin playing music in A
            else if (_bgmSourceCurrent == _bgmSourceB)
            {
                _bgmSourceB.DOKill(complete: true);
                _bgmSourceB.DOFade(0.0f, MusicTrackFadeOutDurationSeconds).OnComplete(() =>
                {
                    _bgmSourceB.Stop();
                });
                
                _bgmSourceA.volume = 0.0f;
                _bgmSourceA.clip = musicTrack;
                _bgmSourceA.Play();
                
                _bgmSourceA.DOKill();
                _bgmSourceA.DOFade(MusicTrackAudioSourceVolume, MusicTrackFadeInDurationSeconds);
                
                _bgmSourceCurrent = _bgmSourceA;
            }
            
            _isFadingOutTrack = false;
        }
    }
}
