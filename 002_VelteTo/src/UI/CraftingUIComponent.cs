/*
 * Drives a crafting station window: a recipe list, a detail panel for the selected recipe with a
 * 3D model preview, and a list of required materials. HandleCraftingOpenPacket calls Init and then
 * opens the window through UIManager. Init caches the managers and the local player, then builds
 * the recipe list and selects the first recipe. SelectRecipe works out two flags, enough skill and
 * all materials held, which color the requirement text and enable the craft button. While the
 * window is open, skill-gain and inventory-refresh events rebuild the lists. Recipe and material
 * cells are pooled in active and inactive lists rather than destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelteTo.Components;
using VelteTo.Events;
using VelteTo.Managers;
using VelteTo.Network.Packets;
using VelteTo.Resources;
using VelteTo.UI;
using VelteTo.Utility;
using Galrevia.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace VelteTo.UI
{
    public class CraftingUIComponent : WindowUIComponent
    {
        [Header("Crafting Window")]
        [SerializeField] private Button _craftButton;
        [SerializeField] private RectTransform _recipeContentRect;
        [SerializeField] private GameObject _recipeCellPrototype;
        [SerializeField] private Camera _itemPreviewCamera;
        [SerializeField] private TMPro.TextMeshProUGUI _itemInfoText;
        [SerializeField] private TMPro.TextMeshProUGUI _itemDescriptionText;

        [SerializeField] private TMPro.TextMeshProUGUI _itemAttributesText;

        [SerializeField] private TMPro.TextMeshProUGUI _itemCraftingSkillRequirementText;
        [SerializeField] private TMPro.TextMeshProUGUI _itemEquipSkillRequirementText;
        [SerializeField] private RectTransform _recipeMaterialsContentRect;
        [SerializeField] private GameObject _recipeMaterialItemCellPrototype;
        [SerializeField] private GameObject _itemPreviewRoot;
        [SerializeField] private SkillProgressUIComponent _skillProgressUi;

        [Header("Audio")]
        [SerializeField] AudioEvent _beginCraftSound;
        [SerializeField] AudioEvent _completeCraftSound;
        [SerializeField] AudioEvent _failCraftSound;
        
        /// <summary>
        /// Recipes from the last Init, sorted by required skill level; the list order is the
        /// display order.
        /// </summary>
        List<ClientCraftingRecipe> _recipes = new List<ClientCraftingRecipe>();
        /// <summary>
        /// Cell pools: a cell sits in the active list while shown and moves to the inactive list
        /// when the list is rebuilt, so rebuilding reuses objects instead of instantiating new
        /// ones.
        /// </summary>
        List<RecipeCellUIComponent> _activeRecipeCells = new List<RecipeCellUIComponent>();
        List<RecipeCellUIComponent> _inactiveRecipeCells = new List<RecipeCellUIComponent>();
        List<RecipeMaterialCellUIComponent> _activeRecipeMaterialCells = new List<RecipeMaterialCellUIComponent>();
        List<RecipeMaterialCellUIComponent> _inactiveRecipeMaterialCells = new List<RecipeMaterialCellUIComponent>();

        /// <summary>
        /// Placeholder until Init sets the skill the station actually uses.
        /// </summary>
        private Skill _craftingSkill = Skill.Gearcrafting;

        // Cached particular managers to avoid extra calls to singleton access methods in update functions.
        private ResourceManager _resourceManager;

        
        /// <summary>
        /// Null until Init selects the first recipe; stays null when the station sends no recipes.
        /// </summary>
        private ClientCraftingRecipe _selectedRecipe;

        private GameObject _itemPreviewObject;
        private PlayerCharacter _localPlayerState;
        private NetworkEntityComponent _localPlayerNetEnt;
        private InventoryUIComponent _inventoryUi;

        /// <summary>
        /// Both flags describe _selectedRecipe and are set in SelectRecipe; the craft button is
        /// interactable only when both are true.
        /// </summary>
        bool _doesPlayerHaveRequiredCraftSkillLevel = false;
        bool _doesInventoryContainAllMaterials = false;

        private const string ItemPreviewLayerName = "ItemIconRender";

        /// <summary>
        /// Listener ids from Start, kept so OnDestroy can remove exactly these listeners.
        /// </summary>
        private Guid _onSkillLevelGainedEventListenerGuid;
        private Guid _onLocalPlayerInventoryRefreshedEventListenerGuid;

        private void Start() {
            EventManager eventManager = EventManager.Instance;
            _onSkillLevelGainedEventListenerGuid = eventManager.AddEventListener<OnSkillLevelGainedEvent>(OnSkillLevelGained);
            _onLocalPlayerInventoryRefreshedEventListenerGuid = eventManager.AddEventListener<OnLocalPlayerInventoryRefreshedEvent>(OnInventoryRefreshed);
        }

        private void OnDestroy() {
            // Removal is skipped when the manager no longer exists.
            if (EventManager.InstanceExists) {
                EventManager.Instance.RemoveEventListener<OnSkillLevelGainedEvent>(_onSkillLevelGainedEventListenerGuid);
                EventManager.Instance.RemoveEventListener<OnLocalPlayerInventoryRefreshedEvent>(_onLocalPlayerInventoryRefreshedEventListenerGuid);
            }
        }

        /// <summary>
        /// Needs _localPlayerState, so it only works after Init; with level 12, for example, the
        /// title reads "Gearcrafting (Level 12)".
        /// </summary>
        private void RefreshTitle() {
            _titleText.text = $"{Enum.GetName(typeof(Skill), _craftingSkill)} (Level {_localPlayerState.GetSkillLevel(_craftingSkill)})";
        }

        /// <summary>
        /// Pops the most recently pooled cell, or instantiates the prototype under the content rect
        /// when the pool is empty. SetAsLastSibling makes the layout order match the call order,
        /// because a recycled cell otherwise keeps its old position among its siblings.
        /// </summary>
        RecipeCellUIComponent AddRecipeCell() {
            RecipeCellUIComponent recipe;
            if (_inactiveRecipeCells.Count > 0) {
                recipe = _inactiveRecipeCells[_inactiveRecipeCells.Count - 1];
                _inactiveRecipeCells.RemoveAt(_inactiveRecipeCells.Count - 1);
            }
            else {
                recipe = Instantiate(_recipeCellPrototype, Vector3.zero, Quaternion.identity, _recipeContentRect).GetComponent<RecipeCellUIComponent>();
            }

            _activeRecipeCells.Add(recipe);
            recipe.transform.SetAsLastSibling();
            recipe.gameObject.SetActive(true);

            return recipe;
        }

        /// <summary>
        /// Same pooling as AddRecipeCell, but for material cells under the materials content rect.
        /// </summary>
        RecipeMaterialCellUIComponent AddRecipeMaterialCell() {
            RecipeMaterialCellUIComponent recipeMat;
            if (_inactiveRecipeMaterialCells.Count > 0) {
                recipeMat = _inactiveRecipeMaterialCells[_inactiveRecipeMaterialCells.Count - 1];
                _inactiveRecipeMaterialCells.RemoveAt(_inactiveRecipeMaterialCells.Count - 1);
            }
            else {
                recipeMat = Instantiate(_recipeMaterialItemCellPrototype, Vector3.zero, Quaternion.identity, _recipeMaterialsContentRect)
                    .GetComponent<RecipeMaterialCellUIComponent>();
            }
            
            _activeRecipeMaterialCells.Add(recipeMat);
            recipeMat.transform.SetAsLastSibling();
            recipeMat.gameObject.SetActive(true);
            return recipeMat;
        }

        /// <summary>
        /// Returns every shown cell to the pool, then adds one cell per recipe in _recipes order.
        /// </summary>
        private void ConstructRecipeList() {
            // Keeps the template object hidden; each copy is activated explicitly in
            // AddRecipeCell.
            _recipeCellPrototype.gameObject.SetActive(false);

            // Deactivate cells we previously used
            foreach(var cell in new List<RecipeCellUIComponent>(_activeRecipeCells))
            {
                cell.gameObject.SetActive(false);
                _activeRecipeCells.Remove(cell);
                _inactiveRecipeCells.Add(cell);
            }

            // Construct a wrapper for each recipe
            foreach(var recipe in _recipes) {
                {                    
                    RecipeCellUIComponent recipeCell = AddRecipeCell();                    
                    ItemResource outputItem = _resourceManager.GetItem(recipe.OutputItemResId);

                    Texture2D outputIcon = _resourceManager.GetItemIconTexture(outputItem.Id);
                    recipeCell.Initialize(outputItem.Name, outputIcon);

                    // Does player have required skill & do we have the materials?
                    bool materialsInInventory = IsRequiredMaterialsInInventory(recipe);
                    // A cell counts as unlocked only when the player has both the skill level and
                    // every material; either one missing shows it as locked.
                    recipeCell.IsRecipeUnlocked = _localPlayerState.GetSkillLevel(_craftingSkill) >= recipe.ReqSkillLevel && materialsInInventory;
                    // The foreach variable is a fresh variable in each iteration, so each cell's
                    // lambda selects its own recipe.
                    recipeCell.SetOnClick(() => SelectRecipe(recipe));
                }
            }
        }

        /// <summary>
        /// Recycles the material cells, then adds one per input of the selected recipe; with no
        /// selection, it returns after recycling and the panel stays empty.
        /// </summary>
        private void ConstructMaterialList() { 
            _recipeMaterialItemCellPrototype.gameObject.SetActive(false);

            // Deactivate cells we previously used
            foreach(var cell in new List<RecipeMaterialCellUIComponent>(_activeRecipeMaterialCells))
            {
                cell.gameObject.SetActive(false);
                _activeRecipeMaterialCells.Remove(cell);
                _inactiveRecipeMaterialCells.Add(cell);
            }

            if (_selectedRecipe == null)
            {
                return;
            }

            // Construct a wrapper for each material
            for (var idx = 0; idx < _selectedRecipe.InputItemResIds.Count; ++idx) {
                long resId = _selectedRecipe.InputItemResIds[idx];
                // Quantities may be shorter than ids: with three ids and two quantities, the third
                // material requires 1.
                uint reqQuantity = 1;

                if (_selectedRecipe.InputItemQuantities.Count > idx)
                    reqQuantity = _selectedRecipe.InputItemQuantities[idx];
                    
                {                    
                    RecipeMaterialCellUIComponent materialCell = AddRecipeMaterialCell();
                    materialCell.Initialize(resId, reqQuantity);

                    long materialCountInInventory = _inventoryUi.GetTotalCountOfSpecificItem(resId);
                    // Marks each material by itself, while the recipe-wide flag comes from
                    // IsRequiredMaterialsInInventory.
                    materialCell.IsItemInInventory = materialCountInInventory >= reqQuantity;
                }
            }

            _craftButton.interactable = _doesPlayerHaveRequiredCraftSkillLevel && _doesInventoryContainAllMaterials;
        }

        /// <summary>
        /// Checks every input against the total count in the inventory, using the same default of 1
        /// for a missing quantity. It returns true for a recipe with no inputs.
        /// </summary>
        private bool IsRequiredMaterialsInInventory(ClientCraftingRecipe recipe)
        {
            bool materialsInInventory = true;
            for (var idx = 0; idx < recipe.InputItemResIds.Count; ++idx) {
                long resId = recipe.InputItemResIds[idx];
                uint reqQuantity = 1;

                if (recipe.InputItemQuantities.Count > idx)
                    reqQuantity = recipe.InputItemQuantities[idx];

                long materialCountInInventory = _inventoryUi.GetTotalCountOfSpecificItem(resId);
                if (materialCountInInventory < reqQuantity) {
                    materialsInInventory = false;
                }
            }
            return materialsInInventory;
        }

        /// <summary>
        /// Requires _selectedRecipe to be set; it is only called from SelectRecipe after the
        /// assignment. It rewrites the name, type, slot and attribute text, and replaces the
        /// preview model.
        /// </summary>
        private void ConstructItemPreview() {
            ItemResource itemResource = _resourceManager.GetItem(_selectedRecipe.OutputItemResId);
            _itemInfoText.text = $"{itemResource.Name}\n<size=75%>{itemResource.ItemType}, {itemResource.Attributes.EquipmentSlot.ToUIString()}</size>";
            _itemDescriptionText.text = string.Empty;
            string attributeStr = string.Empty;
            // Only attributes that are present get a line, so an item with none leaves the
            // attributes text empty.
            if (itemResource.Attributes.Armor > 0) {
                attributeStr += $"{itemResource.Attributes.Armor} Armor\n";
            }
            if (itemResource.Attributes.Damage > 0) {
                attributeStr += $"{itemResource.Attributes.Damage} Damage\n";
            }
            if (itemResource.Attributes.CanBlock) {
                attributeStr += "Blocking\n";
            }
            if (itemResource.Attributes.CanCastRituals ) {
                attributeStr += "Ritual Casting\n";
            }
            if (itemResource.Attributes.CanMine) {
                attributeStr += "Mining\n";
            }
            _itemAttributesText.text = attributeStr;

            string colorStr;
            // The required level is shown in white when the player meets it, otherwise in a
            // different color.
            if (_doesPlayerHaveRequiredCraftSkillLevel) colorStr = "#ffffff";
            else colorStr = "#e43b44";
            long skillLevel = _selectedRecipe.ReqSkillLevel;
            // A required level of 0 is shown as 1.
            if (skillLevel == 0) skillLevel = 1;

            _itemCraftingSkillRequirementText.text = $"Requires <color={colorStr}>{skillLevel} {Enum.GetName(typeof(Skill), _craftingSkill)}</color>";
            _itemEquipSkillRequirementText.text = string.Empty;

            // Destroys the previous preview model so only one model sits under the preview root.
            if (_itemPreviewObject != null) {
                Destroy(_itemPreviewObject);
                _itemPreviewObject = null;
            }

            GameObject itemModelPrefab = _resourceManager.Resources.GetModel(itemResource.ModelId);
            // Passing false keeps the prefab's local position, rotation and scale relative to the
            // preview root.
            _itemPreviewObject = Instantiate(itemModelPrefab, _itemPreviewRoot.transform, false);
            // Moves the model and all its children onto the item icon render layer, so layer-based
            // rendering picks up the whole model.
            _itemPreviewObject.SetLayerRecursively(LayerMask.NameToLayer(ItemPreviewLayerName));
        }

        /// <summary>
        /// Must run before Open, because Open and RefreshTitle use the inventory UI and player
        /// state that are cached here.
        /// </summary>
        public void Init(NetworkEntityComponent stationEntity, Skill craftingSkill, List<ClientCraftingRecipe> recipes) {
            _localPlayerState = WorldManager.Instance.LocalPlayer;
            _localPlayerNetEnt = WorldManager.Instance.LocalPlayerController.NetEnt;
            _resourceManager = ResourceManager.Instance;
            _inventoryUi = UIManager.Instance.InventoryUI;

            _craftingSkill = craftingSkill;
            _skillProgressUi.SetSkill(_craftingSkill);
            
            _recipes.Clear();
            _selectedRecipe = null;
            
            // OrderBy is stable, so recipes with the same required level keep the order they
            // arrived in.
            _recipes = recipes
                .OrderBy(r => r.ReqSkillLevel)
                .ToList();

            ConstructRecipeList();
            // With an empty list, nothing is selected and the detail panels keep their earlier
            // content.
            if (_recipes.Count > 0) {
                SelectRecipe(_recipes[0]);
            }
        }

        public override void Open() {
            // Opens the inventory at a fixed position, locked in crafting mode, next to this
            // window.
            Vector2 location = new Vector2(630, -190);
            _inventoryUi.LockWindowAndOpen(location, InventoryLockType.Crafting);

            RefreshTitle();
            base.Open();
        }

        /// <summary>
        /// Closes this window first, then the inventory it locked open, and releases that lock.
        /// </summary>
        public override void Close() {
            base.Close();
            UIManager.Instance.CloseWindow(_inventoryUi);
            _inventoryUi.UnlockWindow();
        }

        /// <summary>
        /// Ignored when the window is already closed. Otherwise it tells the server, then closes
        /// locally without waiting for a reply.
        /// </summary>
        public override void CloseRequest() {
            if (!this.IsOpen) return;

            // Send out crafting close request
            CraftingCloseRequestPacket closePacket = new CraftingCloseRequestPacket();
            NetworkManager.Instance.QueueOutgoingPacket(closePacket);
            this.Close();
        }

        /// <summary>
        /// Recomputes both requirement flags before building the preview and material list, since
        /// both read them.
        /// </summary>
        public void SelectRecipe(ClientCraftingRecipe recipe) {
            _selectedRecipe = recipe;
            _doesPlayerHaveRequiredCraftSkillLevel = _localPlayerState.GetSkillLevel(_craftingSkill) >= _selectedRecipe.ReqSkillLevel;
            _doesInventoryContainAllMaterials = IsRequiredMaterialsInInventory(_selectedRecipe);

            ConstructItemPreview();
            ConstructMaterialList();
        }

        /// <summary>
        /// Only queues a request; the result comes back through HandleCraftingCraftPacket. Skill
        /// and material checks are left to the button's interactable state.
        /// </summary>
        public void OnClickCraft() {
            if (_selectedRecipe == null) {
                Debug.LogWarning("No recipe selected");
                return;
            }

            CraftingCraftRequestPacket packet = new CraftingCraftRequestPacket();
            packet.RecipeId = _selectedRecipe.Id;
            NetworkManager.Instance.QueueOutgoingPacket(packet);
            _beginCraftSound?.Play();
        }
        
        /// <summary>
        /// Drops onto this window do nothing, replacing the base window's drop handling.
        /// </summary>
        public override void OnDrop(UnityEngine.EventSystems.PointerEventData eventData)
        {
            return;
        }

        /// <summary>
        /// Calling SelectRecipe again refreshes both flags, the requirement color and the preview
        /// for the new level.
        /// </summary>
        private void OnSkillLevelGained(OnSkillLevelGainedEvent e) {
            if (!IsOpen) return;

            RefreshTitle();
            if (_selectedRecipe != null) SelectRecipe(_selectedRecipe);
            ConstructRecipeList();
            ConstructMaterialList();
        }

        /// <summary>
        /// Only the materials flag can change here, so the preview and its skill text are not
        /// rebuilt.
        /// </summary>
        public void OnInventoryRefreshed(OnLocalPlayerInventoryRefreshedEvent ev) {
            if (!IsOpen) return;

            Debug.Log("Inventory refreshed, reconstructing");
            if (_selectedRecipe != null) _doesInventoryContainAllMaterials = IsRequiredMaterialsInInventory(_selectedRecipe);
            ConstructRecipeList();
            ConstructMaterialList();
        }

        public void HandleCraftingOpenPacket(NetworkPacket packet) {
            Debug.Log("CraftingUIComponent::HandleCraftingOpenPacket()");
            // The cast assumes the caller routes only open packets here; any other packet type
            // would throw InvalidCastException.
            CraftingOpenPacket craftingOpenPacket = (CraftingOpenPacket)packet;
            NetworkEntityComponent ent = WorldManager.Instance.GetNetworkEntity(craftingOpenPacket.StationEntNetId);

            Init(ent, craftingOpenPacket.CraftingSkill, craftingOpenPacket.Recipes);
            UIManager.Instance.OpenWindow(this);
        }

        public void HandleCraftingClosePacket(NetworkPacket packet) {
            Debug.Log("CraftingUIComponent::HandleCraftingClosePacket()");
            UIManager.Instance.CloseWindow(this);
        }

        /// <summary>
        /// Only plays feedback; list updates come through OnInventoryRefreshed, not here.
        /// </summary>
        public void HandleCraftingCraftPacket(NetworkPacket packet) {
            Debug.Log("CraftingUIComponent::HandleCraftingCraftPacket()");
            CraftingCraftPacket craftPacket = (CraftingCraftPacket)packet;
            if (craftPacket.Status != CraftStatus.Success) {
                _failCraftSound?.Play();
                return;
            }
            _completeCraftSound?.Play();
        }
    }
}
