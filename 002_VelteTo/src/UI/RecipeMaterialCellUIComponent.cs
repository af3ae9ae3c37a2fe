/*
 * Displays one crafting material. Initialize looks up the item by resource id, writes its name
 * with the quantity and shows its icon. The IsItemInInventory setter picks the name color from the
 * flag's value.
 */
using VelteTo.Managers;
using VelteTo.Resources;
using UnityEngine;

namespace VelteTo.UI {
    public class RecipeMaterialCellUIComponent : MonoBehaviour {
        public ItemResource Item { get; private set; }

        [SerializeField]
        private TMPro.TextMeshProUGUI _nameText;
        [SerializeField] private UnityEngine.UI.RawImage _itemIconImage;

        [SerializeField]
        private Color _itemNotInInventoryColor = Color.red;
        [SerializeField]
        private Color _itemInInventoryColor = Color.white;

        public bool IsItemInInventory {
            get {
                return _isItemInInventory;
            }
            set {
                _isItemInInventory = value;
                _nameText.color = _isItemInInventory ? _itemInInventoryColor : _itemNotInInventoryColor;
            }
        }
        private bool _isItemInInventory = false;

        public void Initialize(long itemResId, uint quantity) {
            ResourceManager resourceManager = ResourceManager.Instance;
            Item = resourceManager.GetItem(itemResId);

            // Quantities above 1 get a bold prefix and use the plural name when one is set, so 3
            // of an item with no plural name gives a bold 3 followed by the singular name.
            // Quantities of 0 and 1 show the bare name, or an empty string if the name is null.
            if (quantity > 1) {
                if (!string.IsNullOrEmpty(Item.PluralName)) {
                    _nameText.text = $"<b>{quantity}</b> {Item.PluralName}";
                } else {
                    _nameText.text = $"<b>{quantity}</b> {Item.Name}";
                }
            } else {
                _nameText.text = Item.Name ?? "";
            }
            // The icon object is switched on here even if the texture lookup returns null.
            _itemIconImage.texture = resourceManager.GetItemIconTexture(Item.Id);
            _itemIconImage.gameObject.SetActive(true);
        }
    }
}
