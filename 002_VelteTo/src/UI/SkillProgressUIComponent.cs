/*
 * Progress bar and level labels for one skill of the local player. Refresh reads the level, the
 * exp, and the exp thresholds of the current and next level from the local player. Exp and level
 * events for the same skill update the cached values in place and flash the bar background or
 * level text green, then white. SetSkill switches the skill and refreshes, and enabling the object
 * also refreshes.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using VelteTo.Events;
using VelteTo.Managers;
using VelteTo.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VelteTo.UI
{
    public class SkillProgressUIComponent : MonoBehaviour
    {
        [SerializeField] private Skill _skill;
        [SerializeField] private TextMeshProUGUI _levelText;
        [SerializeField] private TextMeshProUGUI _nextLevelText;
        [SerializeField] private TextMeshProUGUI _expText;
        [SerializeField] private Slider _progressSlider;
        [SerializeField] private Image _progressSliderBackground;

        /// <summary>
        /// Cached by Refresh and updated by events; the slider position is computed from these
        /// values.
        /// </summary>
        private uint _selectedSkillExp;
        private uint _selectedSkillLevel;
        private uint _selectedSkillExpToCurrentLevel;
        private uint _selectedSkillExpToNextLevel;

        private System.Guid _onSkillExpGainedEventListenerGuid;
        private System.Guid _onSkillLevelGainedEventListenerGuid;
        private System.Guid _onLocalPlayerSkillsUpdatedEventListenerGuid;

        private void Start()
        {
            EventManager eventManager = UnitySingleton<EventManager>.Instance;
            _onSkillExpGainedEventListenerGuid = eventManager.AddEventListener<OnSkillExpGainedEvent>(OnSkillExpGained);
            _onSkillLevelGainedEventListenerGuid = eventManager.AddEventListener<OnSkillLevelGainedEvent>(OnSkillLevelGained);
            _onLocalPlayerSkillsUpdatedEventListenerGuid = eventManager.AddEventListener<OnLocalPlayerSkillsUpdatedEvent>(OnLocalPlayerSkillsUpdated);
        }

        private void OnDestroy()
        {
            // Removal is skipped when the manager no longer exists.
            if (UnitySingleton<EventManager>.InstanceExists)
            {
                UnitySingleton<EventManager>.Instance.RemoveEventListener<OnSkillExpGainedEvent>(_onSkillExpGainedEventListenerGuid);
                UnitySingleton<EventManager>.Instance.RemoveEventListener<OnSkillLevelGainedEvent>(_onSkillLevelGainedEventListenerGuid);
                UnitySingleton<EventManager>.Instance.RemoveEventListener<OnLocalPlayerSkillsUpdatedEvent>(_onLocalPlayerSkillsUpdatedEventListenerGuid);
            }
        }

        private void OnEnable()
        {
            Refresh();
        }

        private void OnSkillExpGained(OnSkillExpGainedEvent e)
        {
            if (_skill == e.Skill)
            {
                // Exp is accumulated locally rather than read again, and the bar is redrawn
                // against the cached thresholds.
                _selectedSkillExp += e.Exp;
                RefreshSelectedSkillExp(_selectedSkillExp);

                // Flash: 0.3 s to green, then 0.5 s back to white.
                Sequence sequence = DOTween.Sequence();
                sequence.Append(_progressSliderBackground.DOColor(Color.green, 0.3f));
                sequence.Append(_progressSliderBackground.DOColor(Color.white, 0.5f));
                sequence.Play();
            }
        }

        private void OnSkillLevelGained(OnSkillLevelGainedEvent e)
        {
            if (_skill == e.Skill)
            {
                // A level-up brings new thresholds, which are cached before the exp bar is redrawn
                // against them.
                _selectedSkillLevel = e.Level;
                _selectedSkillExpToCurrentLevel = e.ExpToCurrentLevel;
                _selectedSkillExpToNextLevel = e.ExpToNextLevel;
                RefreshSelectedSkillLevel(e.Level);
                RefreshSelectedSkillExp(_selectedSkillExp);

                Sequence sequence = DOTween.Sequence();
                sequence.Append(_levelText.DOColor(Color.green, 0.3f));
                sequence.Append(_levelText.DOColor(Color.white, 0.5f));
                sequence.Play();
            }
        }

        private void OnLocalPlayerSkillsUpdated(OnLocalPlayerSkillsUpdatedEvent e)
        {
            Refresh();
        }

        public void Refresh()
        {
            var worldManager = UnitySingleton<WorldManager>.Instance;

            // Nothing changes before a local player exists; the fields keep their last values.
            if (worldManager.LocalPlayer == null)
            {
                return;
            }

            uint skillLevel = worldManager.LocalPlayer.GetSkillLevel(_skill);
            uint skillExp = worldManager.LocalPlayer.GetSkillExp(_skill);
            _selectedSkillLevel = skillLevel;
            _selectedSkillExp = skillExp;
            _selectedSkillExpToCurrentLevel = worldManager.LocalPlayer.GetSkillExpForCurrentLevel(_skill);
            _selectedSkillExpToNextLevel = worldManager.LocalPlayer.GetSkillExpForNextLevel(_skill);
            RefreshSelectedSkillExp(skillExp);
            RefreshSelectedSkillLevel(skillLevel);
        }

        public void RefreshSelectedSkillExp(uint exp)
        {
            _expText.text = $"{exp}";
            // Fraction of the way through the current level: with thresholds 100 and 300 and exp
            // 150, the value is (150-100)/(300-100) = 0.25.
            _progressSlider.value = ((float)(exp) - _selectedSkillExpToCurrentLevel) /
                ((float)(_selectedSkillExpToNextLevel) - _selectedSkillExpToCurrentLevel);
        }

        public void RefreshSelectedSkillLevel(uint level)
        {
            _levelText.text = $"{level}";
            // The next level shown is capped at 99: level 5 shows 6, and level 99 shows 99.
            _nextLevelText.text = $"{(uint)Mathf.Min(99f, level + 1)}";
        }
        
        public void SetSkill(Skill skill)
        {
            _skill = skill;
            Refresh();
        }
    }
}
