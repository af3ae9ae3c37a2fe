/*
 * A skill list cell whose write-only properties set its icon, level label, selection background
 * color and button interactivity. Assigning OnClick first removes the button's runtime listeners,
 * so repeated assignments replace rather than stack handlers. A missing button makes the
 * assignment do nothing.
 */
using DG.Tweening;
using VelteTo.Events;
using VelteTo.Managers;
using VelteTo.Network.Packets;
using VelteTo.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace VelteTo.UI
{
    public class SkillCellUIComponent : MonoBehaviour
    {
        [SerializeField] private Color _selectedColor = Color.green;
        [SerializeField] private Color _deselectedColor = Color.white;
        [SerializeField] private Image _bgImage;
        [SerializeField] private Image _iconImage;
        [SerializeField] private TextMeshProUGUI _levelText;
        [SerializeField] private Button _button;

        public Sprite IconSprite { set => _iconImage.sprite = value; }
        public uint Level { set => _levelText.text = value.ToString();}
        public UnityEngine.Events.UnityAction OnClick
        {
            set
            {
                _button?.onClick.RemoveAllListeners();
                _button?.onClick.AddListener(value);
            }
        }

        public bool IsSelected
        {
            // True applies the selected color; false applies the deselected one.
            set => _bgImage.color = value ? _selectedColor : _deselectedColor;
        }

        public bool IsInteractable
        {
            set => _button.interactable = value;
        }
    }
}
