/*
 * Drives the character window, which shows the local player's name, attributes, derived combat
 * chances, equipment damage and armor, class bonuses and five equipment slots. Init stores the
 * player's info, equipment and class components. On its first call it also registers two event
 * listeners and binds each slot widget to its ItemSlot, and OnDestroy removes those listeners
 * again. Stat events fill a cache that is rendered into text, while UpdateStats stores bonus
 * values that RefreshClassInfo renders on the next Open. The equipment display is rebuilt from
 * EquipmentComponent state, and unequip requests go to NetworkManager instead of changing the
 * slots directly. Init must run before Open, because Open reads the stored player info.
 */
using System.Collections.Generic;
using VelteTo.Components;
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
    public class CharacterUIComponent : WindowUIComponent
    {
        // Accessors
        public InventoryItemUIComponent MainhandSlot => _mainhandSlot;
        public InventoryItemUIComponent OffhandSlot => _offhandSlot;
        public InventoryItemUIComponent HeadSlot => _headSlot;
        public InventoryItemUIComponent TorsoSlot => _torsoSlot;
        public InventoryItemUIComponent LegSlot => _legSlot;

        [Header("Character Window")]
        [SerializeField] private TextMeshProUGUI _nameText;
        [SerializeField] private TextMeshProUGUI _statsText;
        [SerializeField] private TextMeshProUGUI _formulasText;
        [SerializeField] private TextMeshProUGUI _damageText;
        [SerializeField] private TextMeshProUGUI _armorText;
        [SerializeField] private TextMeshProUGUI _classInfoText;

        // Equipment
        [SerializeField] private InventoryItemUIComponent _mainhandSlot;
        [SerializeField] private InventoryItemUIComponent _offhandSlot;
        [SerializeField] private InventoryItemUIComponent _headSlot;
        [SerializeField] private InventoryItemUIComponent _torsoSlot;
        [SerializeField] private InventoryItemUIComponent _legSlot;

        // Dependencies
        private InfoComponent _localPlayerInfo;
        private EquipmentComponent _localPlayerEquipment;
        private ClassComponent _localPlayerClass;

        /// <summary>
        /// Holds the latest value per Stat from stat events. Entries are only added or overwritten,
        /// never removed, so a stat missing from a later event keeps its last value.
        /// </summary>
        private Dictionary<Stat, uint> _stats = new Dictionary<Stat, uint>();
        /// <summary>
        /// Copied from the Damage and Armor entries of stat events. Both stay zero, and display as
        /// "0", until an event carries them.
        /// </summary>
        private uint _equipmentDamage;
        private uint _equipmentArmor;

        /// <summary>
        /// Makes sure listener registration and slot binding happen only once across repeated Init
        /// calls, and tells OnDestroy whether there are listener GUIDs to remove.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Both bonus fields are written only by UpdateStats. _classBonuses is read by
        /// RefreshClassInfo, and _statBonuses feeds the formulas text.
        /// </summary>
        private ClassBonuses _classBonuses;
        private StatBonuses _statBonuses;

        /// <summary>
        /// Rebuilds the class text from scratch. It writes a header with the title and four class
        /// stat numbers, or "No Class", then adds one line for each nonzero experience bonus. It is
        /// called only from Open, so bonuses stored later by UpdateStats appear the next time the
        /// window opens.
        /// </summary>
        private void RefreshClassInfo()
        {
            if (_localPlayerClass != null)
            {
                _classInfoText.text = $"<size=125%><b>{_localPlayerClass.ClassStats.ClassTitle}</b></size>\n" +
                    $"<b>{_localPlayerClass.ClassStats.ClassArtisan}</b> Artisan, <b>{_localPlayerClass.ClassStats.ClassExplorer}</b> Explorer, <b>{_localPlayerClass.ClassStats.ClassWarrior}</b> Warrior, <b>{_localPlayerClass.ClassStats.ClassAscetic}</b> Ascetic\n\n";
            }
            else
            {
                _classInfoText.text = $"<size=125%><b>No Class</b></size>\n\n";
            }

            // Refresh class bonuses
            if (_classBonuses.CraftingExpBonus != 0)
            {
                // Bonuses are stored as fractions and printed with two decimals, so 0.125 is shown
                // as "12.50% bonus crafting skills experience".
                float bonusPercent = _classBonuses.CraftingExpBonus * 100;
                _classInfoText.text += $"<b>{bonusPercent:0.00}</b>% bonus crafting skills experience\n";
            }

            if (_classBonuses.ForagingExpBonus != 0)
            {
                float bonusPercent = _classBonuses.ForagingExpBonus * 100;
                _classInfoText.text += $"<b>{bonusPercent:0.00}</b>% bonus foraging skills experience\n";
            }

            if (_classBonuses.CombatExpBonus != 0)
            {
                float bonusPercent = _classBonuses.CombatExpBonus * 100;
                _classInfoText.text += $"<b>{bonusPercent:0.00}</b>% bonus combat skills experience\n";
            }
        }

        /// <summary>
        /// The null-conditional calls skip any slot field left unassigned in the inspector. The
        /// same pattern is used by every slot access in this class.
        /// </summary>
        private void ClearAllItemSlots()
        {
            _mainhandSlot?.Clear();
            _offhandSlot?.Clear();
            _headSlot?.Clear();
            _torsoSlot?.Clear();
            _legSlot?.Clear();
        }

        /// <summary>
        /// Lists only stats already received, always in the order Strength, Stamina, Smarts, Speed,
        /// whatever order the event used. Other cached stats such as Armor and Damage are not
        /// listed here.
        /// </summary>
        private void RefreshAttributesText()
        {
            string statsText = string.Empty;

            if (_stats.ContainsKey(Stat.Strength))
            {
                statsText += $"Strength: <b>{_stats[Stat.Strength]}</b>\n";
            }
            if (_stats.ContainsKey(Stat.Stamina))
            {
                statsText += $"Stamina: <b>{_stats[Stat.Stamina]}</b>\n";
            }
            if (_stats.ContainsKey(Stat.Smarts))
            {
                statsText += $"Smarts: <b>{_stats[Stat.Smarts]}</b>\n";
            }
            if (_stats.ContainsKey(Stat.Speed))
            {
                statsText += $"Speed: <b>{_stats[Stat.Speed]}</b>\n";
            }

            _statsText.text = statsText;
        }


        protected override void Awake()
        {
            base.Awake();
        }

        public override void Open()
        {
            base.Open();

            // If we're trying to open Character UI while still trading, close barter
            if (UnitySingleton<UIManager>.Instance.BarterUI.IsOpen)
            {
                UnitySingleton<UIManager>.Instance.CloseWindow(UnitySingleton<UIManager>.Instance.BarterUI);
            }

            // The title uses the same name as _nameText. Equipment and class info are refreshed on
            // every open, because class bonuses are rendered nowhere else.
            _titleText.text = _localPlayerInfo.Name;

            RefreshEquipment();
            RefreshEquipmentStats();
            RefreshClassInfo();
        }

        public override void OnDrop(PointerEventData eventData)
        {
            // Don't do anything, just to override the Window UI Component's action
        }

        /// <summary>
        /// Calls the base window's Close directly, with no further checks.
        /// </summary>
        public override void CloseRequest()
        {
            base.Close();
        }

        /// <summary>
        /// These GUIDs come from AddEventListener in Init and are the keys OnDestroy needs to
        /// remove the same listeners.
        /// </summary>
        private System.Guid _onLocalPlayerStatsUpdatedEventListenerGuid;
        private System.Guid _onLocalPlayerEquipmentRestoredEventListenerGuid;

        private void OnDestroy()
        {
            // Removal is skipped when the manager no longer exists.
            if (_isInitialized && UnitySingleton<EventManager>.InstanceExists)
            {
                UnitySingleton<EventManager>.Instance.RemoveEventListener<OnLocalPlayerStatsUpdatedEvent>(_onLocalPlayerStatsUpdatedEventListenerGuid);
                UnitySingleton<EventManager>.Instance.RemoveEventListener<OnLocalPlayerEquipmentRestoredEvent>(_onLocalPlayerEquipmentRestoredEventListenerGuid);
            }
        }

        /// <summary>
        /// Later calls skip listener registration and slot binding, and only swap the player
        /// components and refresh the name, equipment and stat text. Class info is not refreshed
        /// here.
        /// </summary>
        public void Init(
            InfoComponent localPlayerInfo, 
            EquipmentComponent localPlayerEquipment, 
            ClassComponent localPlayerClass)
        {
            if (!_isInitialized)
            {
                _onLocalPlayerStatsUpdatedEventListenerGuid = UnitySingleton<EventManager>.Instance.AddEventListener<OnLocalPlayerStatsUpdatedEvent>(OnLocalPlayerStatsUpdated);
                _onLocalPlayerEquipmentRestoredEventListenerGuid = UnitySingleton<EventManager>.Instance.AddEventListener<OnLocalPlayerEquipmentRestoredEvent>(OnLocalPlayerEquipmentRestored);

                _mainhandSlot?.InitializeEquipmentItem(this, ItemSlot.MainHand);
                _offhandSlot?.InitializeEquipmentItem(this, ItemSlot.OffHand);
                _headSlot?.InitializeEquipmentItem(this, ItemSlot.Head);
                _torsoSlot?.InitializeEquipmentItem(this, ItemSlot.Torso);
                _legSlot?.InitializeEquipmentItem(this, ItemSlot.Legs);
            }

            _isInitialized = true;

            _localPlayerInfo = localPlayerInfo;
            _localPlayerEquipment = localPlayerEquipment;
            _localPlayerClass = localPlayerClass;

            _nameText.text = _localPlayerInfo.Name;

            RefreshEquipment();
            RefreshEquipmentStats();
        }

        /// <summary>
        /// Stores both bonus sets and rewrites the formulas text at once. Chance values are printed
        /// unscaled with two decimals, so 12.5 becomes "12.50%", unlike class bonuses, which are
        /// multiplied by 100.
        /// </summary>
        public void UpdateStats(StatBonuses bonuses, ClassBonuses classBonuses)
        {
            this._statBonuses = bonuses;
            this._classBonuses = classBonuses;

            _formulasText.text = $"Hit Chance: <b>{_statBonuses.BaseHitChance:0.00}</b>%\n" +
                $"Dodge Chance: <b>{_statBonuses.BaseDodgeChance:0.00}</b>%\n" +
                $"Block Chance: <b>{_statBonuses.BaseBlockChance:0.00}</b>%\n" +
                $"Skill Success Bonus: <b>{_statBonuses.SkillSuccessBonus:0.00}</b>%";
        }

        /// <summary>
        /// Changes only the slot widget, not EquipmentComponent. A non-equippable item is logged
        /// and ignored, and an ItemSlot value other than the five handled here does nothing.
        /// </summary>
        public void EquipItem(InventoryItem item, ItemSlot destEquipmentSlot)
        {
            if (!item.Resource.IsEquippable)
            {
                Debug.LogError($"Tried to equip item {item.Resource.Name} to equipment slot {destEquipmentSlot}, but that item is not equippable!");
                return;
            }

            // Find correct slot
            if (destEquipmentSlot == ItemSlot.MainHand)
            {
                _mainhandSlot?.SetItem(item, 0u);
            }
            else if (destEquipmentSlot == ItemSlot.OffHand)
            {
                _offhandSlot?.SetItem(item, 0u);
            }
            else if (destEquipmentSlot == ItemSlot.Head)
            {
                _headSlot?.SetItem(item, 0u);
            }
            else if (destEquipmentSlot == ItemSlot.Torso)
            {
                _torsoSlot?.SetItem(item, 0u);
            }
            else if (destEquipmentSlot == ItemSlot.Legs)
            {
                _legSlot?.SetItem(item, 0u);
            }
        }

        /// <summary>
        /// Only sends the unequip request through NetworkManager and leaves the slot widget
        /// unchanged. RemoveEquipment or RefreshEquipment are what clear it. Any other slot value
        /// sends nothing.
        /// </summary>
        public void UnequipItem(ItemSlot equipmentSlot)
        {
            if (equipmentSlot == ItemSlot.MainHand)
            {
                UnitySingleton<NetworkManager>.Instance.InventoryUnequip(ItemSlot.MainHand);
            }
            else if (equipmentSlot == ItemSlot.OffHand)
            {
                UnitySingleton<NetworkManager>.Instance.InventoryUnequip(ItemSlot.OffHand);
            }
            else if (equipmentSlot == ItemSlot.Head)
            {
                UnitySingleton<NetworkManager>.Instance.InventoryUnequip(ItemSlot.Head);
            }
            else if (equipmentSlot == ItemSlot.Torso)
            {
                UnitySingleton<NetworkManager>.Instance.InventoryUnequip(ItemSlot.Torso);
            }
            else if (equipmentSlot == ItemSlot.Legs)
            {
                UnitySingleton<NetworkManager>.Instance.InventoryUnequip(ItemSlot.Legs);
            }
        }

        /// <summary>
        /// Clears just the matching widget and leaves the EquipmentComponent state untouched.
        /// </summary>
        public void RemoveEquipment(ItemSlot equipmentSlot)
        {
            if (equipmentSlot == ItemSlot.MainHand)
            {
                _mainhandSlot?.Clear();
            }
            else if (equipmentSlot == ItemSlot.OffHand)
            {
                _offhandSlot?.Clear();
            }
            else if (equipmentSlot == ItemSlot.Head)
            {
                _headSlot?.Clear();
            }
            else if (equipmentSlot == ItemSlot.Torso)
            {
                _torsoSlot?.Clear();
            }
            else if (equipmentSlot == ItemSlot.Legs)
            {
                _legSlot?.Clear();
            }
        }

        /// <summary>
        /// Clearing all slots first means a slot that is no longer in the Equipped map shows empty
        /// instead of a stale item. It needs _localPlayerEquipment, so it can only work after Init.
        /// </summary>
        public void RefreshEquipment()
        {
            ClearAllItemSlots();

            // Load in all equipped items, if any
            foreach (KeyValuePair<ItemSlot, InventoryItem> equipped in _localPlayerEquipment.EquipmentState.Equipped)
            {
                ItemSlot equipmentSlot = equipped.Key;
                InventoryItem item = equipped.Value;

                EquipItem(item, equipmentSlot);
            }
        }

        /// <summary>
        /// Renders the cached totals as plain numbers. It does not recompute them.
        /// </summary>
        public void RefreshEquipmentStats()
        {
            _damageText.text = $"{_equipmentDamage}";
            _armorText.text = $"{_equipmentArmor}";
        }

        /// <summary>
        /// Damage and Armor values go to their own fields and are also cached in _stats. If the
        /// same stat appears twice in one event, the later value wins.
        /// </summary>
        public void OnLocalPlayerStatsUpdated(OnLocalPlayerStatsUpdatedEvent ev)
        {
            foreach (var (stat, value) in ev.Stats)
            {
                if (stat == Stat.Armor)
                {
                    _equipmentArmor = value;
                }
                else if (stat == Stat.Damage)
                {
                    _equipmentDamage = value;
                }

                if (_stats.ContainsKey(stat))
                {
                    _stats[stat] = value;
                }
                else
                {
                    _stats.Add(stat, value);
                }
            }

            // Update ALL relevant player UI
            RefreshEquipmentStats();
            RefreshAttributesText();
        }

        /// <summary>
        /// Rebuilds every slot from the restored component state.
        /// </summary>
        public void OnLocalPlayerEquipmentRestored(OnLocalPlayerEquipmentRestoredEvent ev)
        {
            RefreshEquipment();
        }

        /// <summary>
        /// Applies one property change to an equipped item. "durability" takes U16Value and
        /// "enchantment_id" takes I64Value. An empty slot or an unknown name is logged and returns
        /// without writing anything. The slot widget is not refreshed here.
        /// </summary>
        public void HandleItemPropertyBagDeltaPacket(ItemPropertyBagDeltaPacket packet)
        {
            var item = _localPlayerEquipment.GetItemInSlot(packet.EquipmentSlot.Value);
            if (item == null)
            {
                Debug.LogWarning($"Failed to set equipment item durability, there was no item in equipment slot {packet.EquipmentSlot.Value}");
                return;
            }

            if (packet.ValueName == "durability")
            {
                item.Value.PropertyBag.durability = packet.U16Value.Value;
            }
            else if (packet.ValueName == "enchantment_id")
            {
                item.Value.PropertyBag.enchantment_id = packet.I64Value.Value;
            }
            else
            {
                Debug.LogWarning("Unhandled ItemPropertyBagDelta: " + packet.ValueName);
                return;
            }

            // Writes the modified item back so EquipmentComponent holds the new property value.
            _localPlayerEquipment.SetItemInSlot(packet.EquipmentSlot.Value, item.Value);
        }
    }
}
