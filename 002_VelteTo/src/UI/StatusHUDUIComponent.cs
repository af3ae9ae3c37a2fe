/*
 * The local player's status on screen: name and health.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VelteTo.Components;

namespace VelteTo.UI
{
    public class StatusHUDUIComponent : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _nameText;
        [SerializeField] private TextMeshProUGUI _healthText;
        [SerializeField] private Image _healthFillImage;

        private InfoComponent _character;

        public void Init(InfoComponent character)
        {
            _character = character;
            _nameText.text = character.Name;
        }

        private void Update()
        {
            if (_character == null || _character.Health == null)
            {
                return;
            }

            uint hp = _character.Health.Hp;
            uint maxHp = _character.Health.MaxHp;
            _healthText.text = $"{hp} / {maxHp}";
            _healthFillImage.fillAmount = maxHp == 0 ? 0f : (float)hp / maxHp;
        }
    }
}
