/*
 * Icon cell for one active spell effect. Initialize stores its name, description, icon and
 * durations. Each frame, Update counts down the remaining time, shrinks the fill to match, and
 * gives the hover tooltip a text with the time left. The fill is tinted by whether the effect is
 * bad.
 */
using System;
using VelteTo.Managers;
using VelteTo.Network.Packets;
using VelteTo.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace VelteTo.UI
{
    public class SpellEffectCellUIComponent : MonoBehaviour
    {
        [SerializeField] private RawImage _iconImage;
        [SerializeField] private Image _durationFill;
        [SerializeField] private Color _badEffectColor = Color.red;
        [SerializeField] private Color _normalEffectColor = Color.white;

        private HoverTooltipUIComponent _hoverTooltip;
        private long _id;
        private string _name;
        private string _description;
        private float _durationSeconds;
        private float _remainingSeconds;

        private void Update()
        {
            // Clamped at zero so the countdown stops there. With a 10 s duration and 4 s left, the
            // fill is 0.4.
            _remainingSeconds = Mathf.Max(_remainingSeconds - Time.deltaTime, 0);
            _durationFill.fillAmount = Mathf.Clamp(_remainingSeconds / _durationSeconds, 0, 1);

            if (_hoverTooltip != null)
            {
                _hoverTooltip.GetTooltipString = () =>
                {
                    var time = TimeSpan.FromSeconds(_remainingSeconds);
                    // Minutes and two-digit seconds: 75 s shows 1:15.
                    string timeString = time.ToString(@"m\:ss");
                    var result = $"<b>{_name}</b>\n{_description}";

                    // Effects with no duration get no time line.
                    if (_durationSeconds > 0)
                    {
                        result += $"\n\n<i>{timeString} remaining</i>";
                    }

                    return result;
                };
            }
        }

        public void Initialize(
            long id,
            string name,
            string description,
            Texture2D icon,
            float durationSeconds,
            float remainingSeconds,
            bool isBad)
        {
            _id = id;
            _name = name;
            _description = description;
            _iconImage.texture = icon;
            _durationSeconds = durationSeconds;
            _remainingSeconds = remainingSeconds;
            // Needs a HoverTooltipUIComponent on the same object; Update skips the tooltip until
            // Initialize has set it.
            _hoverTooltip = GetComponent<HoverTooltipUIComponent>();
            _hoverTooltip.ShouldUpdateEveryOtherFrame = true;

            _durationFill.color = isBad ? _badEffectColor : _normalEffectColor;
        }
    }
}
