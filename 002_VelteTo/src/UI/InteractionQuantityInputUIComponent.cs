/*
 * Shows a side panel of amounts for a menu cell that needs a quantity, and reports the chosen
 * amount back through that cell. Open stores the host menu, the host cell and the maximum, shows
 * the preset amounts that fit within the maximum, and places the panel beside the cell. Near the
 * screen's right edge the panel flips to the menu's left side. Picking "x" replaces the presets
 * with a text field, and its submitted number takes the same route. The panel closes itself once
 * its host menu is inactive, and the menu closes it when the pointer leaves both panel and cell.
 */
using VelteTo.Utility;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using VelteTo.Components;
using VelteTo.Managers;

namespace VelteTo.UI
{
    public class InteractionQuantityInputUIComponent : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public RectTransform RectTransform { get; private set; }
        public bool IsMouseOver { get; private set; }

        public InteractionMenuUIComponent HostMenu { get; private set; }
        public InteractionMenuItemUIComponent HostMenuItem { get; private set; }

        [SerializeField] private GameObject _dropdownInputPanel;
        [SerializeField] private InteractionMenuItemUIComponent _dropOneCell;
        [SerializeField] private InteractionMenuItemUIComponent _dropFiveCell;
        [SerializeField] private InteractionMenuItemUIComponent _dropTenCell;
        [SerializeField] private InteractionMenuItemUIComponent _dropFiftyCell;
        [SerializeField] private InteractionMenuItemUIComponent _dropHundredCell;
        [SerializeField] private InteractionMenuItemUIComponent _dropFiveHundredCell;
        [SerializeField] private InteractionMenuItemUIComponent _dropThousandCell;
        [SerializeField] private InteractionMenuItemUIComponent _dropFiveThousandCell;
        [SerializeField] private InteractionMenuItemUIComponent _dropTenThousandCell;
        [SerializeField] private InteractionMenuItemUIComponent _dropFiftyThousandCell;
        [SerializeField] private InteractionMenuItemUIComponent _dropHundredThousandCell;
        [SerializeField] private InteractionMenuItemUIComponent _dropFiveHundredThousandCell;
        [SerializeField] private InteractionMenuItemUIComponent _dropOneMillionCell;
        [SerializeField] private InteractionMenuItemUIComponent _dropAllCell;
        [SerializeField] private InteractionMenuItemUIComponent _dropAllButOneCell;
        [SerializeField] private InteractionMenuItemUIComponent _dropXPrevCell;
        [SerializeField] private InteractionMenuItemUIComponent _dropXCell;

        [SerializeField] private GameObject _inputFieldPanel;
        [SerializeField] private TMP_InputField _inputField;
        [SerializeField] private TextMeshProUGUI _inputFieldTitle;

        /// <summary>
        /// Largest amount offered, set by each Open. The "all" cell uses it, and preset cells above
        /// it stay hidden.
        /// </summary>
        private uint _maxQuantity;

        /// <summary>
        /// Focus state recorded at the end of the previous frame.
        /// </summary>
        private bool _wasInputFieldFocused;

        public bool IsExtraInputPanelEnabled => _inputField.gameObject.activeSelf;

        private void Update()
        {
            // Return submits only if the field was focused going into this frame, so pressing it
            // while typing elsewhere does not submit.
            if (_wasInputFieldFocused && UnityEngine.Input.GetKeyDown(KeyCode.Return))
            {
                SubmitExtraInputFieldPanel();
            }

            _wasInputFieldFocused = _inputField.isFocused;

            // HostMenu is set by Open. When the menu is hidden, the panel closes with it.
            if (!HostMenu.gameObject.activeSelf)
                Close();
        }

        /// <summary>
        /// Hides every cell, so a panel reopened with a smaller maximum shows none of the previous
        /// larger presets.
        /// </summary>
        private void DisableAllMenuCells()
        {
            _dropOneCell.gameObject.SetActive(false);
            _dropFiveCell.gameObject.SetActive(false);
            _dropTenCell.gameObject.SetActive(false);
            _dropFiftyCell.gameObject.SetActive(false);
            _dropHundredCell.gameObject.SetActive(false);
            _dropFiveHundredCell.gameObject.SetActive(false);
            _dropThousandCell.gameObject.SetActive(false);
            _dropFiveThousandCell.gameObject.SetActive(false);
            _dropTenThousandCell.gameObject.SetActive(false);
            _dropFiftyThousandCell.gameObject.SetActive(false);
            _dropHundredThousandCell.gameObject.SetActive(false);
            _dropFiveHundredThousandCell.gameObject.SetActive(false);
            _dropOneMillionCell.gameObject.SetActive(false);
            _dropAllCell.gameObject.SetActive(false);
            _dropAllButOneCell.gameObject.SetActive(false);
            _dropXPrevCell.gameObject.SetActive(false);
            _dropXCell.gameObject.SetActive(false);
        }

        /// <summary>
        /// The "x", "all" and "1" cells always show, and each preset shows only once the maximum
        /// reaches it. Max 7 gives x, all (7), 1, all but one (6) and 5. Max 2 gives only x, all
        /// (2) and 1, since "all but one" would equal 1.
        /// </summary>
        private void SetupAndEnableSupportedMenuCells()
        {
            // Each label repeats the host cell's text before the amount.
            var hostMenuText = HostMenuItem.Text;

            _dropXCell.gameObject.SetActive(true);
            _dropXCell.Setup($"{hostMenuText} x", null, false, 0);
            _dropXCell.SetOnClick(() =>
            {
                OpenExtraInputFieldPanel(HostMenuItem);
            });

            _dropAllCell.gameObject.SetActive(true);
            _dropAllCell.Setup($"{hostMenuText} all ({_maxQuantity})", null, false, 0);
            _dropAllCell.SetOnClick(() =>
            {
                // The closure reads _maxQuantity at click time, and Open sets it before rebuilding
                // the cells.
                OnClickMenuItem(_maxQuantity);
            });

            _dropOneCell.gameObject.SetActive(true);
            _dropOneCell.Setup($"{hostMenuText} 1", null, false, 0);
            _dropOneCell.SetOnClick(() =>
            {
                OnClickMenuItem(1);
            });

            if (_maxQuantity > 2)
            {
                _dropAllButOneCell.gameObject.SetActive(true);
                _dropAllButOneCell.Setup($"{hostMenuText} all but one", null, false, 0);
                _dropAllButOneCell.SetOnClick(() =>
                {
                    OnClickMenuItem(_maxQuantity - 1);
                });
            }

            if (_maxQuantity >= 5)
            {
                _dropFiveCell.gameObject.SetActive(true);
                _dropFiveCell.Setup($"{hostMenuText} 5", null, false, 0);
                _dropFiveCell.SetOnClick(() =>
                {
                    OnClickMenuItem(5);
                });
            }

            if (_maxQuantity >= 10)
            {
                _dropTenCell.gameObject.SetActive(true);
                _dropTenCell.Setup($"{hostMenuText} 10", null, false, 0);
                _dropTenCell.SetOnClick(() =>
                {
                    OnClickMenuItem(10);
                });
            }

            if (_maxQuantity >= 50)
            {
                _dropFiftyCell.gameObject.SetActive(true);
                _dropFiftyCell.Setup($"{hostMenuText} 50", null, false, 0);
                _dropFiftyCell.SetOnClick(() =>
                {
                    OnClickMenuItem(50);
                });
            }

            if (_maxQuantity >= 100)
            {
                _dropHundredCell.gameObject.SetActive(true);
                _dropHundredCell.Setup($"{hostMenuText} 100", null, false, 0);
                _dropHundredCell.SetOnClick(() =>
                {
                    OnClickMenuItem(100);
                });
            }

            if (_maxQuantity >= 500)
            {
                _dropFiveHundredCell.gameObject.SetActive(true);
                _dropFiveHundredCell.Setup($"{hostMenuText} 500", null, false, 0);
                _dropFiveHundredCell.SetOnClick(() =>
                {
                    OnClickMenuItem(500);
                });
            }

            if (_maxQuantity >= 1000)
            {
                _dropThousandCell.gameObject.SetActive(true);
                _dropThousandCell.Setup($"{hostMenuText} 1,000", null, false, 0);
                _dropThousandCell.SetOnClick(() =>
                {
                    OnClickMenuItem(1000);
                });
            }

            if (_maxQuantity >= 5000)
            {
                _dropFiveThousandCell.gameObject.SetActive(true);
                _dropFiveThousandCell.Setup($"{hostMenuText} 5,000", null, false, 0);
                _dropFiveThousandCell.SetOnClick(() =>
                {
                    OnClickMenuItem(5000);
                });
            }

            if (_maxQuantity >= 10000)
            {
                _dropTenThousandCell.gameObject.SetActive(true);
                _dropTenThousandCell.Setup($"{hostMenuText} 10,000", null, false, 0);
                _dropTenThousandCell.SetOnClick(() =>
                {
                    OnClickMenuItem(10000);
                });
            }

            if (_maxQuantity >= 50000)
            {
                _dropFiftyThousandCell.gameObject.SetActive(true);
                _dropFiftyThousandCell.Setup($"{hostMenuText} 50,000", null, false, 0);
                _dropFiftyThousandCell.SetOnClick(() =>
                {
                    OnClickMenuItem(50000);
                });
            }

            if (_maxQuantity >= 100000)
            {
                _dropHundredThousandCell.gameObject.SetActive(true);
                _dropHundredThousandCell.Setup($"{hostMenuText} 100,000", null, false, 0);
                _dropHundredThousandCell.SetOnClick(() =>
                {
                    OnClickMenuItem(100000);
                });
            }

            if (_maxQuantity >= 500000)
            {
                _dropFiveHundredThousandCell.gameObject.SetActive(true);
                _dropFiveHundredThousandCell.Setup($"{hostMenuText} 500,000", null, false, 0);
                _dropFiveHundredThousandCell.SetOnClick(() =>
                {
                    OnClickMenuItem(500000);
                });
            }

            if (_maxQuantity >= 1000000)
            {
                _dropOneMillionCell.gameObject.SetActive(true);
                _dropOneMillionCell.Setup($"{hostMenuText} 1,000,000", null, false, 0);
                _dropOneMillionCell.SetOnClick(() =>
                {
                    OnClickMenuItem(1000000);
                });
            }
        }

        /// <summary>
        /// Each call rebuilds the cells from scratch and places the panel again, so switching the
        /// hovered cell moves one shared panel.
        /// </summary>
        public void Open(InteractionMenuUIComponent hostMenu, InteractionMenuItemUIComponent hostMenuItem, uint maxQuantity)
        {
            if (RectTransform == null)
            {
                RectTransform = gameObject.GetComponent<RectTransform>();
            }

            HostMenu = hostMenu;
            HostMenuItem = hostMenuItem;

            _maxQuantity = maxQuantity;

            DisableAllMenuCells();
            SetupAndEnableSupportedMenuCells();

            // Right edge of the screen in canvas units, plus 64 units of slack before the panel
            // flips.
            var canvasX = UnitySingleton<UIManager>.Instance.GetCanvasPositionFromScreenPosition(new Vector2(Screen.width, 0)).x + 64;

            // By default the panel sits one menu width to the right of the menu. If its right edge
            // would pass the limit, it moves left of the menu by its own width instead. Example:
            // menu x 900, menu width 200 and panel width 180 give 1280; with a limit of 1100 the
            // panel goes to 900 - 180 = 720.
            var additionalDistance = HostMenu.RectTransform.sizeDelta.x;
            var panelRightEdge = HostMenu.RectTransform.anchoredPosition.x + additionalDistance + RectTransform.sizeDelta.x;
            if (panelRightEdge > canvasX)
            {
                additionalDistance = -RectTransform.sizeDelta.x;
            }

            // Lines the panel up with the hovered cell: the content's scroll offset, plus the
            // cell's y, plus half the cell's height.
            var additionalOffset = hostMenu.ContentRectTransform.anchoredPosition.y + HostMenuItem.RectTransform.anchoredPosition.y + HostMenuItem.RectTransform.sizeDelta.y / 2;
            RectTransform.anchoredPosition = HostMenu.RectTransform.anchoredPosition + new Vector2(additionalDistance, additionalOffset);

            // Always starts on the preset list, with the typed-amount field hidden.
            _dropdownInputPanel.gameObject.SetActive(true);
            _inputFieldPanel.gameObject.SetActive(false);

            gameObject.SetActive(true);
        }

        /// <summary>
        /// Hides the panel and gives the chat back the input that the typed-amount field took. The
        /// host references and _maxQuantity remain until the next Open.
        /// </summary>
        public void Close()
        {
            UnitySingleton<UIManager>.Instance.ChatUI.IsChatInputEnabled = true;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Replaces the preset list with a titled text field and focuses it. Chat input is switched
        /// off while the field is up, and only a successful submit switches it back on.
        /// </summary>
        public void OpenExtraInputFieldPanel(InteractionMenuItemUIComponent hostMenuItem)
        {
            _inputFieldTitle.text = $"{hostMenuItem.Text} how many?";

            _dropdownInputPanel.gameObject.SetActive(false);
            _inputFieldPanel.gameObject.SetActive(true);
            UnitySingleton<UIManager>.Instance.ChatUI.IsChatInputEnabled = false;
            _inputField.Select();
        }

        public void SubmitExtraInputFieldPanel()
        {
            // uint.Parse throws on empty text, non-digits, negative values or values above
            // 4,294,967,295. The field is then reset to "0" and stays open.
            var quantity = 0u;

            try
            {
                quantity = uint.Parse(_inputField.text);
            }
            catch (System.Exception)
            {
                _inputField.text = "0";
                return;
            }

            // Zero is ignored and the field stays open, so the "0" written after bad input needs a
            // new entry.
            if (quantity == 0)
                return;

            // Turns chat back on and drops UI focus, then hides both subpanels and clears the text
            // for the next use.
            UnitySingleton<UIManager>.Instance.ChatUI.IsChatInputEnabled = true;
            EventSystem.current.SetSelectedGameObject(null);

            _dropdownInputPanel.gameObject.SetActive(false);
            _inputFieldPanel.gameObject.SetActive(false);
            _inputField.text = string.Empty;

            OnClickMenuItem(quantity);
        }

        /// <summary>
        /// Used by the host menu's Update to keep the panel open while it is hovered and to ignore
        /// clicks on it.
        /// </summary>
        public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
        {
            IsMouseOver = true;
        }

        public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
        {
            IsMouseOver = false;
        }

        /// <summary>
        /// Passes the amount to the host cell. For item actions, the menu registered a handler with
        /// SetOnQuantityInputClick that runs OnClickItemInteraction with this amount and closes the
        /// menu.
        /// </summary>
        public void OnClickMenuItem(uint quantitySelected)
        {
            HostMenuItem.OnQuantityInputClick(quantitySelected);
        }
    }
}
