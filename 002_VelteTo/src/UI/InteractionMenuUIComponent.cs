/*
 * Builds and places a right-click menu of action cells, either for network entities under the
 * cursor or for an inventory item, and hides it on cancel, on a click elsewhere or when its host
 * slot disappears. Each public Open looks up scene references on first use, fills the cells
 * through one of the OpenFor methods, closes any leftover quantity panel and moves the menu to the
 * mouse. Cells come from fixed serialized lists and are reused: every fill hides them all, then
 * rewires text, hover and click callbacks for as many as are needed. Hovering a cell that needs an
 * amount opens the shared quantity panel beside it, and the chosen amount returns through that
 * cell's callback.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using VelteTo.Components;
using VelteTo.Events;
using VelteTo.Managers;
using VelteTo.Utility;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace VelteTo.UI
{
    public class InteractionMenuUIComponent : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Reused action cells. Both fill paths index this list by interaction position, so it must
        /// hold at least as many cells as the longest interaction list shown.
        /// </summary>
        [SerializeField] private List<InteractionMenuItemUIComponent> _interactionItems = new();
        [SerializeField] private List<InteractionMenuItemUIComponent> _itemInteractionCells = new();
        public NetworkEntityComponent FocusedEnt { get; private set; }

        [SerializeField] private TMPro.TextMeshProUGUI _entityNameText;
        [SerializeField] private Image _entityBadgeImage;

        [SerializeField] private InteractionMenuItemUIComponent _cancelCell;

        [SerializeField] private InteractionQuantityInputUIComponent _quantityInput;
        public InteractionQuantityInputUIComponent QuantityInput => _quantityInput;

        public RectTransform RectTransform { get; private set; }

        [SerializeField] private RectTransform _contentRectTransform;
        public RectTransform ContentRectTransform => _contentRectTransform;

        [SerializeField] private RectTransform _headerContentRectTransform;
        [SerializeField] private GameObject _uiEntityItemPrototype;

        /// <summary>
        /// Added to the cursor position only when opening for entities, which shifts that menu by
        /// (16, -16) canvas units from the pointer.
        /// </summary>
        [SerializeField] private Vector2 _offset = new Vector2(16, -16);

        private Camera _mainCamera;
        private UIManager _uiManager;

        private Vector2 _interactionMenuScreenPos;
        private Vector3 _focusedEntPositionWhenOpened;

        /// <summary>
        /// Holds the cell that last opened or closed the quantity panel, so hovering that cell
        /// again does not rebuild the panel. Every cell reset clears it.
        /// </summary>
        private InteractionMenuItemUIComponent _lastHoveredMenuItem;

        public bool IsMouseOver { get; private set; }

        /// <summary>
        /// Set only while the menu shows an inventory item. Update closes the menu once this slot
        /// leaves the active hierarchy, and both entity opens and Close clear it.
        /// </summary>
        private InventoryItemUIComponent _hostInventoryItemUi;
        private PlayerInputComponent _localPlayerController;

        /// <summary>
        /// Header entries for the extra entities under the cursor. DestroyAll empties it before
        /// each entity or item fill.
        /// </summary>
        private GameObjectPool<InteractionMenuEntityItemUIComponent> _uiEntityItemPool;

        private void Start()
        {
            // The prototype is hidden so it never appears as a header entry itself. The menu then
            // stays hidden until an Open call.
            _uiEntityItemPrototype.SetActive(false);
            _uiEntityItemPool = new GameObjectPool<InteractionMenuEntityItemUIComponent>(_uiEntityItemPrototype);
            gameObject.SetActive(false);
        }

        private void DisableAllMenuCells()
        {
            _lastHoveredMenuItem = null;
            foreach (var cell in _interactionItems)
            {
                cell.gameObject.SetActive(false);
            }

            foreach (var cell in _itemInteractionCells)
            {
                cell.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Swaps the clicked header entry with the focused entity. The entry is relabelled with the
        /// entity being left and rewired to swap back, and then the other entity becomes focused.
        /// Example: focus A with header entry B. Clicking B focuses B and the entry now reads A;
        /// clicking it again restores A, and the entry reads B. The current focus is copied to a
        /// local first because SetFocusedEnt overwrites FocusedEnt.
        /// </summary>
        private void SwapFocusedEnt(NetworkEntityComponent otherFocusedEnt, InteractionMenuEntityItemUIComponent uiEntityItem)
        {
            var currentFocusedEnt = FocusedEnt;
            uiEntityItem.Initialize(currentFocusedEnt.Info.Name, () =>
            {
                SwapFocusedEnt(currentFocusedEnt, uiEntityItem);
            });

            SetFocusedEnt(otherFocusedEnt);

            // Raised after the cells are rebuilt, so listeners see the new focused entity.
            UnitySingleton<EventManager>.Instance.TriggerEvent(new OnInteractionMenuEntityChangedEvent
            {
                FocusedEnt = otherFocusedEnt,
            });

            var punch = new Vector3(0.06f, 0.06f, 0.06f);
            _entityNameText.transform.DOPunchScale(punch, 0.3f, 10, 1f);
        }

        /// <summary>
        /// Rebuilds the cells for one entity: one per interaction on its Interactable, plus the
        /// cancel cell. Each action cell sends its interaction for the entity's NetId through the
        /// NetworkManager and then closes the menu. The badge is always hidden, and an open
        /// quantity panel is closed because entity actions never take an amount.
        /// </summary>
        private void SetFocusedEnt(NetworkEntityComponent focusedEnt)
        {
            FocusedEnt = focusedEnt;
            _focusedEntPositionWhenOpened = FocusedEnt.transform.position;

            _entityNameText.text = FocusedEnt.Info.Name;
            _entityBadgeImage.enabled = false;

            DisableAllMenuCells();

            if (_quantityInput.gameObject.activeSelf)
                _quantityInput.Close();

            var resourceManager = UnitySingleton<ResourceManager>.Instance;
            // Cell i serves interaction i. The lambdas capture this iteration's menuItem and
            // interaction, so each cell keeps its own pair.
            for (int i = 0; i < focusedEnt.Interactable.Interactions.Count; i++)
            {
                var menuItem = _interactionItems[i];
                var interaction = focusedEnt.Interactable.Interactions[i];
                var icon = resourceManager.GetInteractionIcon(interaction);

                // false and 0 mark the cell as needing no amount, so hovering it closes the
                // quantity panel.
                menuItem.Setup(interaction.ToFriendlyString(), icon, false, 0);
                menuItem.SetOnMouseEnter(() =>
                {
                    OnMouseEnterMenuItem(menuItem);
                });

                menuItem.SetOnClick(() =>
                {
                    UnitySingleton<NetworkManager>.Instance.Interact(focusedEnt.NetId, interaction);
                    Close();
                });

                menuItem.gameObject.SetActive(true);
            }

            _cancelCell.Setup("Cancel", null, false, 0);
            _cancelCell.SetOnMouseEnter(() =>
            {
                OnMouseEnterMenuItem(_cancelCell);
            });

            _cancelCell.SetOnClick(() =>
            {
                Close();
            });
        }

        /// <summary>
        /// Needs at least one entity: the first becomes focused, and First() throws on an empty
        /// list. The others get header entries, each moved to the front, so with A, B, C the header
        /// lists C and then B.
        /// </summary>
        private void OpenForEntityInteraction(List<NetworkEntityComponent> focusedEnts)
        {
            _uiEntityItemPool.DestroyAll();
            foreach (var ent in focusedEnts.Skip(1))
            {
                var item = _uiEntityItemPool.InstantiateWithParent(_headerContentRectTransform);
                item.Initialize(ent.Info.Name, () =>
                {
                    SwapFocusedEnt(ent, item);
                });

                item.transform.SetAsFirstSibling();
            }

            var firstEnt = focusedEnts.First();
            SetFocusedEnt(firstEnt);
            // Clearing the host slot keeps Update from closing this entity menu because of an
            // earlier inventory slot's state.
            _hostInventoryItemUi = null;
        }

        private void OpenForWorldInteraction(Vector2 focusedPosition)
        {
            _uiEntityItemPool.DestroyAll();
            DisableAllMenuCells();
        }

        /// <summary>
        /// Only empties the menu when the item has no Resource. The calling Open still moves and
        /// shows the menu in that case.
        /// </summary>
        private void OpenForItemInteraction(InventoryItemUIComponent itemUi)
        {
            if (itemUi.Item.Resource == null)
            {
                _uiEntityItemPool.DestroyAll();
                DisableAllMenuCells();
                return;
            }

            _uiEntityItemPool.DestroyAll();
            _hostInventoryItemUi = itemUi;

            // For a stack of 12 the title is "12 " followed by PluralName, or by Name when
            // PluralName is empty. A single item shows only Name.
            if (itemUi.Item.Quantity > 1)
            {
                var itemName = itemUi.Item.Resource.Name;
                if (!string.IsNullOrEmpty(itemUi.Item.Resource.PluralName))
                    itemName = itemUi.Item.Resource.PluralName;
                _entityNameText.text = $"{itemUi.Item.Quantity} {itemName}";
            }
            else
            {
                _entityNameText.text = itemUi.Item.Resource.Name;
            }

            DisableAllMenuCells();

            // Opening this menu ends an item combo in progress by completing it with no target
            // slot.
            if (_localPlayerController.CurrentItemComboSourceSlot != null)
            {
                UnitySingleton<EventManager>.Instance.TriggerEvent(new ItemComboInputCompleteEvent
                {
                    TargetSlotUi = null,
                });
            }

            for (int i = 0; i < itemUi.SupportedInteractions.Count; i++)
            {
                var menuItem = _interactionItems[i];
                var itemInteraction = itemUi.SupportedInteractions[i];

                // On a locked item, interactions that require it to be unlocked are skipped. The
                // cell at index i stays hidden, which keeps cells aligned with
                // SupportedInteractions.
                var isBlockedByLock = itemUi.IsLocked && itemInteraction.IsItemUnlockedRequired();
                if (isBlockedByLock)
                    continue;

                // The amount offered defaults to this stack. In a bank-locked inventory, a bank
                // view or a barter area it is instead the total of every stack with this resource
                // id, so "all" covers the whole holding there.
                long itemQuantity = itemUi.Item.Quantity;
                if (itemUi.HostInventory != null && itemUi.HostInventory.WindowLockType == InventoryLockType.Bank)
                    itemQuantity = itemUi.HostInventory.GetTotalCountOfSpecificItem(itemUi.Item.Resource.Id);
                else if (itemUi.HostBankInventory != null)
                    itemQuantity = itemUi.HostBankInventory.GetTotalCountOfSpecificItem(itemUi.Item.Resource.Id);
                else if (itemUi.HostBarter != null)
                    itemQuantity = itemUi.HostBarter.GetTotalCountOfSpecificItem(itemUi.Item.Resource.Id,
                        barterArea: itemUi.BarterArea);

                // A total of one never asks for an amount, so the quantity panel is offered only
                // when more than one is available.
                var isQuantityInputRequired = itemInteraction.IsQuantityInputRequired() && itemQuantity > 1;

                // Clamps the long total into the uint range the panel takes: 5,000,000,000 becomes
                // 4,294,967,295, while 250 stays 250.
                var maxQuantityInput = uint.MaxValue;
                if (itemQuantity < maxQuantityInput)
                    maxQuantityInput = (uint)itemQuantity;

                menuItem.Setup(itemInteraction.ToFriendlyString(), null, isQuantityInputRequired, maxQuantityInput);
                menuItem.SetOnMouseEnter(() =>
                {
                    OnMouseEnterMenuItem(menuItem);
                });
                menuItem.SetOnClick(() =>
                {
                    // A plain click runs the interaction with an amount of 1. For quantity cells
                    // this happens only when the stack holds at least one.
                    if (!isQuantityInputRequired || (isQuantityInputRequired && itemUi.Item.Quantity >= 1))
                        itemUi.OnClickItemInteraction(itemInteraction, 1);

                    Close();
                });

                if (isQuantityInputRequired)
                {
                    // Receives the amount picked in the quantity panel, then runs the interaction
                    // with it and closes the menu.
                    menuItem.SetOnQuantityInputClick((quantity) =>
                    {
                        itemUi.OnClickItemInteraction(itemInteraction, quantity);
                        Close();
                    });
                }

                menuItem.gameObject.SetActive(true);
            }

            _cancelCell.Setup("Cancel", null, false, 0);
            _cancelCell.SetOnMouseEnter(() =>
            {
                OnMouseEnterMenuItem(_cancelCell);
            });

            _cancelCell.SetOnClick(() =>
            {
                Close();
            });
        }

        public void Open(List<NetworkEntityComponent> focusedEnts)
        {
            _localPlayerController = UnitySingleton<WorldManager>.Instance.LocalPlayerController;

            // References are looked up on the first Open of any overload, with a null
            // RectTransform marking that this has not happened yet.
            if (RectTransform == null)
            {
                RectTransform = gameObject.GetComponent<RectTransform>();
                _mainCamera = UnitySingleton<GameManager>.Instance.MainCamera;
                _uiManager = UnitySingleton<UIManager>.Instance;
            }

            OpenForEntityInteraction(focusedEnts);

            // Closed after the cells are built, so a panel left from the previous menu never
            // appears next to the new cells.
            if (_quantityInput.gameObject.activeSelf)
                _quantityInput.Close();

            // The mouse position is converted to canvas space because anchoredPosition is measured
            // in canvas units.
            _interactionMenuScreenPos = _uiManager.GetCanvasPositionFromScreenPosition(Input.mousePosition);
            RectTransform.anchoredPosition = _interactionMenuScreenPos + _offset;

            gameObject.SetActive(true);
        }

        public void Open(Vector2 focusedPosition)
        {
            _localPlayerController = UnitySingleton<WorldManager>.Instance.LocalPlayerController;

            if (RectTransform == null)
            {
                RectTransform = gameObject.GetComponent<RectTransform>();
                _mainCamera = UnitySingleton<GameManager>.Instance.MainCamera;
                _uiManager = UnitySingleton<UIManager>.Instance;
            }

            OpenForWorldInteraction(focusedPosition);

            if (_quantityInput.gameObject.activeSelf)
                _quantityInput.Close();

            _interactionMenuScreenPos = _uiManager.GetCanvasPositionFromScreenPosition(Input.mousePosition);
            RectTransform.anchoredPosition = _interactionMenuScreenPos;

            gameObject.SetActive(true);
        }

        public void Open(InventoryItemUIComponent itemUi)
        {
            _localPlayerController = UnitySingleton<WorldManager>.Instance.LocalPlayerController;

            if (RectTransform == null)
            {
                RectTransform = gameObject.GetComponent<RectTransform>();
                _mainCamera = UnitySingleton<GameManager>.Instance.MainCamera;
                _uiManager = UnitySingleton<UIManager>.Instance;
            }

            OpenForItemInteraction(itemUi);

            if (_quantityInput.gameObject.activeSelf)
                _quantityInput.Close();

            _interactionMenuScreenPos = _uiManager.GetCanvasPositionFromScreenPosition(Input.mousePosition);
            RectTransform.anchoredPosition = _interactionMenuScreenPos;

            gameObject.SetActive(true);
        }

        private void Update()
        {
            // Read before the active check so that the outside-click test below also ignores
            // clicks on the panel.
            var isQuantityInputHovered = QuantityInput.IsMouseOver;
            if (QuantityInput.gameObject.activeSelf)
            {
                // The panel stays open while the pointer is over it or over the cell that opened
                // it, or while the typed-amount field is up. Leaving both closes it.
                var isMenuCellTriggered = QuantityInput.HostMenuItem.State ==
                                          InteractionMenuItemUIComponent.MouseState.Hovered;

                if (!isQuantityInputHovered && !isMenuCellTriggered && !QuantityInput.IsExtraInputPanelEnabled)
                    QuantityInput.Close();
            }

            // A left click outside both the menu and the panel dismisses the menu.
            if (!IsMouseOver && !isQuantityInputHovered && Input.GetMouseButtonDown(0))
                Close();

            // The menu also closes when the inventory slot it was opened for stops being active in
            // the hierarchy.
            if (_hostInventoryItemUi != null && !_hostInventoryItemUi.gameObject.activeInHierarchy)
                Close();
        }

        public void Close()
        {
            // Clears the host slot and focused entity so that Update and later opens start empty.
            // The quantity panel closes itself in its own Update once it sees this menu inactive.
            UnitySingleton<EventManager>.Instance.TriggerEvent(new OnInteractionMenuClosedEvent());
            _hostInventoryItemUi = null;
            FocusedEnt = null;
            gameObject.SetActive(false);
        }

        public void OnMouseEnterMenuItem(InteractionMenuItemUIComponent menuItem)
        {
            // Acts only when the hovered cell changes or the panel is closed, so moving within the
            // same cell does not rebuild and move an open panel.
            if (_lastHoveredMenuItem != menuItem || !QuantityInput.gameObject.activeSelf)
            {
                if (menuItem.IsQuantityInputRequired)
                    QuantityInput.Open(this, menuItem, menuItem.MaxQuantityInput);
                else
                    QuantityInput.Close();

                _lastHoveredMenuItem = menuItem;
            }
        }

        /// <summary>
        /// Pointer state used by Update's outside-click check.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            IsMouseOver = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            IsMouseOver = false;
        }
    }
}
