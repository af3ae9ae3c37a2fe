/*
 * Skills window: a row of cells, one per Skill enum value, plus a progress bar and guide text for
 * the selected skill. Open builds the cells the first time, refreshes their levels from the local
 * player, highlights the selection and asks the server for that skill's guide with
 * SkillGuideOpenRequestPacket. Clicking a cell changes _selectedSkill and requests a new guide;
 * UpdateContent shows the text once it is supplied. Skill events refresh the level labels only
 * while the window is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    public class SkillGuideUIComponent : WindowUIComponent
    {
        [Header("Skill Guide Window")] 
        [SerializeField] private TextMeshProUGUI _skillNameText;
        [SerializeField] private SkillProgressUIComponent _skillProgressUIComponent;
        [SerializeField] private TextMeshProUGUI _contentText;
        [Header("Skill Cells")]
        [SerializeField] private GameObject _skillCellPrototype;
        [SerializeField] private RectTransform _skillCellRect;
        
        private List<SkillCellUIComponent> _uiSkillCells = new List<SkillCellUIComponent>();
        /// <summary>
        /// Set only after every cell is built, so if Construct stopped early, Open rebuilds on its
        /// next call.
        /// </summary>
        private bool _isConstructed;
        /// <summary>
        /// Holds the enum's zero value until Open's first UpdateContent sets Cooking.
        /// </summary>
        private Skill _selectedSkill;

        private Guid _onSkillLevelGainedEventListenerGuid;
        private Guid _onLocalPlayerSkillsUpdatedEventListenerGuid;

        private void Start()
        {
            EventManager eventManager = UnitySingleton<EventManager>.Instance;
            _onSkillLevelGainedEventListenerGuid = eventManager.AddEventListener<OnSkillLevelGainedEvent>(OnSkillLevelGained);
            _onLocalPlayerSkillsUpdatedEventListenerGuid = eventManager.AddEventListener<OnLocalPlayerSkillsUpdatedEvent>(OnLocalPlayerSkillsUpdated);
        }

        private void OnDestroy()
        {
            // Removal is skipped when the manager no longer exists.
            if (UnitySingleton<EventManager>.InstanceExists)
            {
                UnitySingleton<EventManager>.Instance.RemoveEventListener<OnSkillLevelGainedEvent>(_onSkillLevelGainedEventListenerGuid);
                UnitySingleton<EventManager>.Instance.RemoveEventListener<OnLocalPlayerSkillsUpdatedEvent>(_onLocalPlayerSkillsUpdatedEventListenerGuid);
            }
        }

        private void OnSkillLevelGained(OnSkillLevelGainedEvent e)
        {
            if (!IsOpen)
            {
                return;
            }

            RefreshSkillLevels();

            // The guide is fetched again only when the levelled skill is the one on display.
            if (_selectedSkill == e.Skill)
            {
                LoadSkillGuideFromServer(_selectedSkill);
            }
        }

        private void OnLocalPlayerSkillsUpdated(OnLocalPlayerSkillsUpdatedEvent e)
        {
            if (!IsOpen)
            {
                return;
            }

            RefreshSkillLevels();
        }

        private void Construct()
        {
            // Clear out existing cells
            foreach (Transform child in _skillCellRect)
            {
                if (child.gameObject == _skillCellPrototype)
                {
                    continue;
                }

                Destroy(child.gameObject);
            }

            _skillCellPrototype.gameObject.SetActive(false);
            _uiSkillCells.Clear();

            // Create cells
            var skillCount = Enum.GetNames(typeof(Skill)).Length;

            for (var i = 0; i < skillCount; i++)
            {
                var skill = (Skill)i;
                Sprite skillIcon = UnitySingleton<ResourceManager>.Instance.GetSkillIcon(skill);
                GameObject skillCellObject = Instantiate(_skillCellPrototype, _skillCellRect, false);
                var cell = skillCellObject.GetComponent<SkillCellUIComponent>();

                if (cell == null)
                {
                    Debug.LogError("Invalid UI Skill cell spawned! SkillCellUIComponent is required on the cell prototype!");
                    return;
                }

                // Each lambda captures its own loop-local skill, so a click selects that cell's
                // skill, highlights it and requests its guide.
                cell.OnClick = () =>
                {
                    _selectedSkill = skill;
                    RefreshSkillCellSelection();
                    LoadSkillGuideFromServer(skill);
                };

                cell.IconSprite = skillIcon;
                // Starts at 1; Open calls RefreshSkillLevels right after Construct to show the
                // player's actual levels.
                cell.Level = 1;
                _uiSkillCells.Add(cell);
                skillCellObject.SetActive(true);
            }

            _isConstructed = true;
        }

        private void RefreshSkillLevels()
        {
            var skillCount = Enum.GetNames(typeof(Skill)).Length;
            
            // Fewer cells than skills means Construct has not run or stopped early.
            if (_uiSkillCells.Count < skillCount)
            {
                Debug.LogWarning("Failed to refresh skill cells! Was the skill window constructed?");
                return;
            }

            for (var i = 0; i < skillCount; i++)
            {
                var skill = (Skill)i;
                uint skillLevel = UnitySingleton<WorldManager>.Instance.LocalPlayer.GetSkillLevel(skill);
                _uiSkillCells[i].Level = skillLevel;
                _uiSkillCells[i].IsInteractable = true;
            }
        }

        private void LoadSkillGuideFromServer(Skill skill)
        {
            UnitySingleton<NetworkManager>.Instance.QueueOutgoingPacket(new SkillGuideOpenRequestPacket
            {
                Skill = skill
            });
        }

        public void RefreshSkillCellSelection()
        {
            var skillCount = Enum.GetNames(typeof(Skill)).Length;

            if (_uiSkillCells.Count < skillCount)
            {
                Debug.LogWarning("Failed to deselect skill cells! Was the skill window constructed?");
                return;
            }

            for (var i = 0; i < skillCount; i++)
            {
                // Compares both values as bytes, matching index i to the skill with value i.
                if ((byte)(i) == (byte)(_selectedSkill))
                {
                    _uiSkillCells[i].IsSelected = true;
                }
                else
                {
                    _uiSkillCells[i].IsSelected = false;
                }
            }
        }

        /// <summary>
        /// The progress bar reads level and exp from the local player through SetSkill and Refresh.
        /// </summary>
        public void UpdateContent(Skill skill, uint level, uint exp, string content)
        {
            _selectedSkill = skill;
            _skillNameText.text = Enum.GetName(typeof(Skill), skill) ?? string.Empty;
            _skillProgressUIComponent.SetSkill(skill);
            _skillProgressUIComponent.Refresh();
            _contentText.text = content;
        }

        public override void Open()
        {
            base.Open();
            _titleText.text = "Skills";

            // On first open, UpdateContent sets Cooking as the selected skill before the cells
            // exist.
            if (!_isConstructed)
            {
                UpdateContent(Skill.Cooking, 1, 0, string.Empty);
                Construct();
                RefreshSkillLevels();
            }
            else
            {
                RefreshSkillLevels();
            }

            RefreshSkillCellSelection();
            // Every open requests the guide of the selected skill again.
            LoadSkillGuideFromServer(_selectedSkill);
        }

        public override void OnDrop(PointerEventData eventData)
        {
        }

        /// <summary>
        /// Closes locally without sending any packet.
        /// </summary>
        public override void CloseRequest()
        {
            base.Close();
        }
    }
}
