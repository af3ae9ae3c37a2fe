/*
 * The local player's status on screen: name, health and a cell for each spell effect on the
 * player, as the last StatsPacket listed them.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VelteTo.Components;
using VelteTo.Events;
using VelteTo.Managers;
using VelteTo.Utility;

namespace VelteTo.UI
{
    public class StatusHUDUIComponent : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _nameText;
        [SerializeField] private TextMeshProUGUI _healthText;
        [SerializeField] private Image _healthFillImage;
        [SerializeField] private RectTransform _spellEffectsContentRect;
        [SerializeField] private GameObject _spellEffectCellPrefab;

        private InfoComponent _character;

        private System.Guid _onLocalPlayerSpellEffectsUpdatedEventListenerGuid;

        private void Start()
        {
            _onLocalPlayerSpellEffectsUpdatedEventListenerGuid = UnitySingleton<EventManager>.Instance.AddEventListener<OnLocalPlayerSpellEffectsUpdatedEvent>(OnSpellEffectsUpdated);
        }

        private void OnDestroy()
        {
            // Removal is skipped when the manager no longer exists.
            if (UnitySingleton<EventManager>.InstanceExists)
            {
                UnitySingleton<EventManager>.Instance.RemoveEventListener<OnLocalPlayerSpellEffectsUpdatedEvent>(_onLocalPlayerSpellEffectsUpdatedEventListenerGuid);
            }
        }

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

        /// <summary>The effect's fourth value is its icon and its fifth the seconds it has left, as the StatsPacket reads them.</summary>
        private void OnSpellEffectsUpdated(OnLocalPlayerSpellEffectsUpdatedEvent e)
        {
            foreach (Transform cell in _spellEffectsContentRect)
            {
                Destroy(cell.gameObject);
            }

            foreach ((long id, string name, string description, long iconId, uint seconds, _, bool isPositive) in e.SpellEffects)
            {
                var cell = Instantiate(_spellEffectCellPrefab, _spellEffectsContentRect).GetComponent<SpellEffectCellUIComponent>();
                cell.Initialize(id, name, description, UnitySingleton<ResourceManager>.Instance.Resources.GetIcon(iconId), seconds, seconds, !isPositive);
            }
        }
    }
}
