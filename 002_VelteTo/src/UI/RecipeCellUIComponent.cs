/*
 * Displays one recipe row: its name, an optional icon, and a name color that the IsRecipeUnlocked
 * setter switches between the locked and unlocked colors. Clicks go to a callback set through
 * SetOnClick.
 */
using VelteTo.Managers;
using VelteTo.Resources;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace VelteTo.UI {
    public class RecipeCellUIComponent : MonoBehaviour {
        public delegate void OnClickRecipe();

        [SerializeField]
        private TMPro.TextMeshProUGUI _nameText;
        [SerializeField] private RawImage _itemIconImage;
        private Image _bg;

        [SerializeField]
        private Color _recipeLockedColor = Color.red;
        [SerializeField]
        private Color _recipeUnlockedColor = Color.white;

        private OnClickRecipe _onClick = null;

        public bool IsRecipeUnlocked {
            get {
                return _isRecipeUnlocked;
            }
            set {
                _isRecipeUnlocked = value;
                // The color changes only when the property is set, so until the first assignment
                // the text keeps its own color.
                _nameText.color = _isRecipeUnlocked ? _recipeUnlockedColor : _recipeLockedColor;
            }
        }
        private bool _isRecipeUnlocked = false;

        public void Initialize(string name, Texture2D iconTexture) {
            if (_bg == null) { // To be initialized on hot load
                _bg = GetComponent<Image>();
            }
            _nameText.text = name;
            _itemIconImage.texture = iconTexture;
            // A null texture hides the icon object rather than showing an empty image.
            _itemIconImage.gameObject.SetActive(iconTexture != null);
        }

        public void OnClick() {
            _onClick?.Invoke();
        }

        public void SetOnClick(OnClickRecipe callback) {
            _onClick = callback;
        }
    }
}
