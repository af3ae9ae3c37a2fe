/*
 * Drives the ritual window: it lists the recipes a station offers, shows the selected recipe's
 * details and required materials, and asks the server to cast it. HandleRitualOpenPacket calls
 * Init, which sorts the recipes, rebuilds the recipe cells and selects the first one. SelectRecipe
 * then fills the text and rebuilds the material cells. Skill-level and inventory events re-run the
 * same rebuild methods, and Update derives the button state each frame from the flags they set.
 * Casting on another entity takes two steps: OnClickPerformRitual raises a target-input event and
 * waits, and OnTargetInputComplete sends the cast request once a target arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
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
    public class RitualUIComponent : WindowUIComponent
    {
        [Header("Ritual Window")] [SerializeField]
        private Button _performRitualButton;

        [SerializeField] private RectTransform _recipeContentRect;
        [SerializeField] private GameObject _recipeCellPrototype;

        [SerializeField] private TextMeshProUGUI _nameText;
        [SerializeField] private TextMeshProUGUI _descriptionText;
        [SerializeField] private TextMeshProUGUI _skillRequirementText;

        [SerializeField] private RectTransform _recipeMaterialsContentRect;
        [SerializeField] private GameObject _recipeMaterialItemCellPrototype;

        [SerializeField] private TextMeshProUGUI _castTargetButtonText;

        private EventManager _eventManager;
        private ResourceManager _resourceManager;

        /// <summary>
        /// Recipes shown in the list; after Init they are sorted by required skill level.
        /// </summary>
        private List<ClientRitualRecipe> _recipes = new();
        /// <summary>
        /// Recipe cells are pooled: cells hidden by ConstructRecipeList move to the inactive list
        /// and are reused before any new instance is made.
        /// </summary>
        private List<RecipeCellUIComponent> _activeRecipeCells = new();
        private List<RecipeCellUIComponent> _inactiveRecipeCells = new();
        private ClientRitualRecipe _selectedRecipe;
        /// <summary>
        /// Material cells use the same active and inactive pooling as the recipe cells.
        /// </summary>
        private List<RecipeMaterialCellUIComponent> _activeRecipeMaterialCells = new();
        private List<RecipeMaterialCellUIComponent> _inactiveRecipeMaterialCells = new();
        private PlayerCharacter _localPlayerState;
        private NetworkEntityComponent _localPlayerNetEnt;
        private InventoryUIComponent _inventoryUi;
        /// <summary>
        /// Set by SelectRecipe and OnInventoryRefreshed. Together with the waiting flag, these
        /// decide in Update whether the perform button can be pressed.
        /// </summary>
        private bool _doesPlayerHaveRequiredSkillLevel;
        private bool _doesInventoryContainAllMaterials;
        private bool _isCastingOnSelf;
        /// <summary>
        /// True from the moment OnClickPerformRitual asks for a target until the
        /// TargetInputCompleteEvent that ends it; the perform button stays blocked meanwhile.
        /// </summary>
        private bool _isWaitingForTargetSelection;

        /// <summary>
        /// Handles returned by AddEventListener, needed in OnDestroy to remove exactly these
        /// listeners.
        /// </summary>
        private Guid _onSkillLevelGainedEventListenerGuid;
        private Guid _targetInputCompleteEventListenerGuid;
        private Guid _onLocalPlayerInventoryRefreshedEventListenerGuid;

        private void Start()
        {
            _eventManager = UnitySingleton<EventManager>.Instance;
            _onSkillLevelGainedEventListenerGuid = _eventManager.AddEventListener<OnSkillLevelGainedEvent>(OnSkillLevelGained);
            _targetInputCompleteEventListenerGuid = _eventManager.AddEventListener<TargetInputCompleteEvent>(OnTargetInputComplete);
            _onLocalPlayerInventoryRefreshedEventListenerGuid = _eventManager.AddEventListener<OnLocalPlayerInventoryRefreshedEvent>(OnInventoryRefreshed);
        }

        private void OnDestroy()
        {
            // Removal is skipped when the manager no longer exists.
            if (UnitySingleton<EventManager>.InstanceExists)
            {
                UnitySingleton<EventManager>.Instance.RemoveEventListener<OnSkillLevelGainedEvent>(_onSkillLevelGainedEventListenerGuid);
                UnitySingleton<EventManager>.Instance.RemoveEventListener<TargetInputCompleteEvent>(_targetInputCompleteEventListenerGuid);
                UnitySingleton<EventManager>.Instance.RemoveEventListener<OnLocalPlayerInventoryRefreshedEvent>(_onLocalPlayerInventoryRefreshedEventListenerGuid);
            }
        }

        private void Update()
        {
            // Recomputed every frame, so the button follows flag changes from any handler without
            // each handler touching the button.
            _performRitualButton.interactable =
                (!_isWaitingForTargetSelection) && _doesPlayerHaveRequiredSkillLevel && _doesInventoryContainAllMaterials;
        }

        /// <summary>
        /// Sets the target mode and its label. If a target pick is already pending, it raises a
        /// completion event with a null target, which OnTargetInputComplete takes as a cancel: it
        /// clears the waiting flag and sends no cast.
        /// </summary>
        private void SetIsCastingOnSelf(bool val)
        {
            _isCastingOnSelf = val;

            string targetText = _isCastingOnSelf ? "Self" : "Other";
            _castTargetButtonText.text = $"Target: <b>{targetText}</b>";

            if (_isWaitingForTargetSelection)
            {
                _eventManager.TriggerEvent(new TargetInputCompleteEvent
                {
                    TargetEntity = null
                });
            }
        }

        private void RefreshTitle()
        {
            // The title uses the enum name of Skill.Ritual and the local player's current level in
            // it, so it needs _localPlayerState set by Init.
            _titleText.text = $"{Enum.GetName(typeof(Skill), Skill.Ritual)} (Level {_localPlayerState.GetSkillLevel(Skill.Ritual)})";
        }

        /// <summary>
        /// Takes the last pooled cell if there is one; otherwise it instantiates the prototype
        /// under the recipe content rect. Moving the cell to last sibling keeps on-screen order
        /// equal to call order, so cells appear in recipe order.
        /// </summary>
        private RecipeCellUIComponent AddRecipeCell()
        {
            RecipeCellUIComponent result;

            if (_inactiveRecipeCells.Count > 0)
            {
                result = _inactiveRecipeCells[^1];
                _inactiveRecipeCells.RemoveAt(_inactiveRecipeCells.Count - 1);
            }
            else
            {
                result = Instantiate(_recipeCellPrototype, Vector3.zero, Quaternion.identity,
                        _recipeContentRect)
                    .GetComponent<RecipeCellUIComponent>();
            }

            _activeRecipeCells.Add(result);
            result.transform.SetAsLastSibling();
            result.gameObject.SetActive(true);
            return result;
        }

        private RecipeMaterialCellUIComponent AddRecipeMaterialCell()
        {
            RecipeMaterialCellUIComponent result;

            if (_inactiveRecipeMaterialCells.Count > 0)
            {
                result = _inactiveRecipeMaterialCells[^1];
                _inactiveRecipeMaterialCells.RemoveAt(_inactiveRecipeMaterialCells.Count - 1);
            }
            else
            {
                result = Instantiate(_recipeMaterialItemCellPrototype, Vector3.zero, Quaternion.identity,
                        _recipeMaterialsContentRect)
                    .GetComponent<RecipeMaterialCellUIComponent>();
            }

            _activeRecipeMaterialCells.Add(result);
            result.transform.SetAsLastSibling();
            result.gameObject.SetActive(true);

            return result;
        }

        private void ConstructRecipeList()
        {
            // The prototype stays hidden, so new instances start inactive until AddRecipeCell
            // activates them.
            _recipeCellPrototype.gameObject.SetActive(false);

            // deconstruct active
            foreach (RecipeCellUIComponent cell in new List<RecipeCellUIComponent>(_activeRecipeCells))
            {
                cell.gameObject.SetActive(false);
                _activeRecipeCells.Remove(cell);
                _inactiveRecipeCells.Add(cell);
            }

            foreach (ClientRitualRecipe recipe in _recipes)
            {
                RecipeCellUIComponent uiRecipeCell = AddRecipeCell();
                Texture2D spellIcon = _resourceManager.Resources.GetIcon(recipe.IconId);
                uiRecipeCell.Initialize(recipe.Name, spellIcon);
                // A recipe counts as unlocked only when both the skill level and the materials
                // suffice. The perform button instead uses the separate flags of the selected
                // recipe.
                uiRecipeCell.IsRecipeUnlocked = _localPlayerState.GetSkillLevel(Skill.Ritual) >=
                    recipe.ReqSkillLevel && IsRequiredMaterialsInInventory(recipe);
                // The foreach variable is fresh on each pass, so each cell's click selects its own
                // recipe.
                uiRecipeCell.SetOnClick(() => { SelectRecipe(recipe); });
            }
        }

        private void ConstructMaterialList()
        {
            _recipeMaterialItemCellPrototype.gameObject.SetActive(false);

            // deconstruct active
            foreach (RecipeMaterialCellUIComponent cell in new List<RecipeMaterialCellUIComponent>(
                         _activeRecipeMaterialCells))
            {
                cell.gameObject.SetActive(false);
                _activeRecipeMaterialCells.Remove(cell);
                _inactiveRecipeMaterialCells.Add(cell);
            }

            // With no selection, the material list is left empty after the old cells are pooled.
            if (_selectedRecipe == null)
            {
                return;
            }

            // construct new set of cells
            for (var i = 0; i < _selectedRecipe.InputItemResIds.Count; i++)
            {
                var requiredResId = _selectedRecipe.InputItemResIds[i];

                // A missing quantity defaults to 1: with ids [A, B, C] and quantities [3, 2], C
                // needs one unit.
                uint requiredQuantity = 1;

                if (_selectedRecipe.InputItemQuantities.Count > i)
                {
                    requiredQuantity = _selectedRecipe.InputItemQuantities[i];
                }

                var uiRecipeCell = AddRecipeMaterialCell();
                uiRecipeCell.Initialize(requiredResId, requiredQuantity);

                var inventoryResCount = _inventoryUi.GetTotalCountOfSpecificItem(requiredResId);
                // The cell is marked present when the inventory's total count of that item meets
                // the required quantity.
                uiRecipeCell.IsItemInInventory = inventoryResCount >= requiredQuantity;
            }
        }

        /// <summary>
        /// Uses the same id-to-quantity pairing as ConstructMaterialList. Returns false if any one
        /// material falls short, and true for a recipe with no inputs.
        /// </summary>
        private bool IsRequiredMaterialsInInventory(ClientRitualRecipe recipe)
        {
            var result = true;

            for (var i = 0; i < recipe.InputItemResIds.Count; i++)
            {
                var requiredResId = recipe.InputItemResIds[i];

                uint requiredQuantity = 1;

                if (recipe.InputItemQuantities.Count > i)
                {
                    requiredQuantity = recipe.InputItemQuantities[i];
                }

                var inventoryResCount = _inventoryUi.GetTotalCountOfSpecificItem(requiredResId);
                if (inventoryResCount < requiredQuantity)
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Caches the local player and managers, opens the inventory window beside this one, and
        /// resets the recipe list and selection before rebuilding.
        /// </summary>
        public void Init(NetworkEntityComponent stationEntity, List<ClientRitualRecipe> recipes)
        {
            _localPlayerState = UnitySingleton<WorldManager>.Instance.LocalPlayer;
            _localPlayerNetEnt = UnitySingleton<WorldManager>.Instance.LocalPlayerController.NetEnt;
            _resourceManager = UnitySingleton<ResourceManager>.Instance;
            _inventoryUi = UnitySingleton<UIManager>.Instance.InventoryUI;
            UnitySingleton<UIManager>.Instance.OpenWindow(_inventoryUi);

            _recipes.Clear();
            _selectedRecipe = null;

            if (recipes.Count > 0)
            {
                // OrderBy is stable, so recipes with equal required level keep the order they
                // arrived in. ToList produces a new list, not the caller's.
                _recipes = recipes
                   .OrderBy(r => r.ReqSkillLevel)
                   .ToList();
            }

            ConstructRecipeList();

            if (_recipes.Count > 0)
            {
                SelectRecipe(_recipes[0]);
            }
            else
            {
                // With no recipes, the detail texts are blanked, and ConstructMaterialList only
                // pools old cells because _selectedRecipe is null.
                _nameText.text = string.Empty;
                _descriptionText.text = string.Empty;
                _skillRequirementText.text = string.Empty;
                ConstructMaterialList();
            }

            RefreshTitle();
            // Each Init starts the window in self-target mode.
            SetIsCastingOnSelf(true);
        }

        /// <summary>
        /// The inventory window opened in Init is closed together with this one.
        /// </summary>
        public override void Close()
        {
            base.Close();
            UnitySingleton<UIManager>.Instance.CloseWindow(_inventoryUi);
        }

        public override void CloseRequest()
        {
            // The guard keeps a closed window from sending another close packet to the server.
            if (!IsOpen)
            {
                return;
            }

            UnitySingleton<NetworkManager>.Instance.QueueOutgoingPacket(new RitualCloseRequestPacket());
            Close();
        }

        /// <summary>
        /// Updates both gating flags for the new recipe, then the text and the material cells. The
        /// skill line turns red (#e43b44) when the player's Ritual level is below the requirement.
        /// </summary>
        public void SelectRecipe(ClientRitualRecipe recipe)
        {
            _selectedRecipe = recipe;
            _doesPlayerHaveRequiredSkillLevel =
                _localPlayerState.GetSkillLevel(Skill.Ritual) >= _selectedRecipe.ReqSkillLevel;
            _doesInventoryContainAllMaterials = IsRequiredMaterialsInInventory(_selectedRecipe);

            _nameText.text = recipe.Name;
            _descriptionText.text = recipe.Description;

            var reqSkillColor = "#ffffff";

            if (!_doesPlayerHaveRequiredSkillLevel)
            {
                reqSkillColor = "#e43b44";
            }

            _skillRequirementText.text =
                $"Requires <color={reqSkillColor}>{_selectedRecipe.ReqSkillLevel} {Enum.GetName(typeof(Skill), Skill.Ritual)}</color> to perform";

            ConstructMaterialList();
        }

        public void OnClickTargetMode()
        {
            SetIsCastingOnSelf(!_isCastingOnSelf);
        }

        public void OnClickPerformRitual()
        {
            if (_selectedRecipe == null)
            {
                Debug.LogWarning("No ritual selected");
                return;
            }

            // For another target the cast is deferred: the request is sent from
            // OnTargetInputComplete once a target is chosen.
            if (!_isCastingOnSelf)
            {
                _isWaitingForTargetSelection = true;
                _eventManager.TriggerEvent(new TargetInputBeginEvent());
                return;
            }

            PerformRitual(_localPlayerNetEnt.NetId);
        }

        public override void OnDrop(PointerEventData eventData)
        {
        }

        /// <summary>
        /// Queues a cast request naming the selected recipe and the target. Both callers reach it
        /// only after a recipe was selected.
        /// </summary>
        private void PerformRitual(ulong targetEntNetId)
        {
            UnitySingleton<NetworkManager>.Instance.QueueOutgoingPacket(new RitualCastRequestPacket
            {
                RitualId = _selectedRecipe.Id,
                TargetEntNetId = targetEntNetId
            });
        }

        // EVENTS

        private void OnSkillLevelGained(OnSkillLevelGainedEvent e)
        {
            // Level-ups while the window is closed are ignored; Init rebuilds everything on the
            // next open.
            if (!IsOpen)
            {
                return;
            }

            RefreshTitle();
            // SelectRecipe recomputes the skill flag and the requirement text. The recipe list is
            // then rebuilt so unlock states reflect the new level.
            if (_selectedRecipe != null) SelectRecipe(_selectedRecipe);
            ConstructRecipeList();
            ConstructMaterialList();
        }

        public void OnTargetInputComplete(TargetInputCompleteEvent ev)
        {
            // Ignores completions this window did not ask for.
            if (!_isWaitingForTargetSelection)
            {
                return;
            }

            _isWaitingForTargetSelection = false;

            // A null target means the selection was cancelled, so nothing is sent.
            if (ev.TargetEntity != null)
            {
                PerformRitual(ev.TargetEntity.NetId);
            }
        }

        public void OnInventoryRefreshed(OnLocalPlayerInventoryRefreshedEvent ev)
        {
            Debug.Log("Inventory refreshed, reconstructing");

            // Only the materials flag changes here; the skill flag keeps its last value.
            if (_selectedRecipe != null)
            {
                _doesInventoryContainAllMaterials = IsRequiredMaterialsInInventory(_selectedRecipe);
            }

            ConstructRecipeList();
            ConstructMaterialList();
        }

        // PACKETS

        public void HandleRitualOpenPacket(NetworkPacket packet)
        {
            Debug.Log("RitualUIComponent::HandleRitualOpenPacket()");
            // The cast throws if any packet type other than RitualOpenPacket is passed in.
            var openPacket = (RitualOpenPacket)packet;
            var stationEntity = UnitySingleton<WorldManager>.Instance
                .GetNetworkEntity(openPacket.StationEntNetId);
            Init(stationEntity, openPacket.Rituals);
            // Init runs before the window opens, so content is built before it is shown.
            UnitySingleton<UIManager>.Instance.OpenWindow(this);
        }

        public void HandleRitualClosePacket(NetworkPacket packet)
        {
            Debug.Log("RitualUIComponent::HandleRitualClosePacket()");
            UnitySingleton<UIManager>.Instance.CloseWindow(this);

            // A pending target pick is cancelled with an event whose target is left null.
            if (_isWaitingForTargetSelection)
            {
                _eventManager.TriggerEvent(new TargetInputCompleteEvent()); // cancel
            }
        }

        /// <summary>
        /// Only logs; a cast reply does not change the window.
        /// </summary>
        public void HandleRitualCastPacket(NetworkPacket packet)
        {
            Debug.Log("RitualUIComponent::HandleRitualCastPacket()");
        }
    }
}
