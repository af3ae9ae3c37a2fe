/*
 * The one tooltip on screen: shown beside the pointer with the text of the element it belongs to,
 * until that element hides it.
 */
using TMPro;
using UnityEngine;

namespace VelteTo.UI
{
    public class TooltipUIComponent : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _text;
        [SerializeField] private Vector2 _offset = new Vector2(16f, -16f);

        /// <summary>
        /// The element whose text is shown, null while hidden. UpdateContent and Hide ignore any
        /// other element, so a late Hide from an element the pointer left cannot hide text that
        /// another element has since shown.
        /// </summary>
        private GameObject _owner;

        private void Start()
        {
            // Hides the tooltip at startup unless a Show before Start already gave it an owner.
            if (_owner == null)
            {
                gameObject.SetActive(false);
            }
        }

        public void Show(GameObject owner, string text)
        {
            _owner = owner;
            _text.text = text;
            gameObject.SetActive(true);
            transform.SetAsLastSibling();
            // Placed at once rather than a frame later in Update.
            FollowPointer();
        }

        public void UpdateContent(GameObject owner, string text)
        {
            if (owner == _owner)
            {
                _text.text = text;
            }
        }

        public void Hide(GameObject owner)
        {
            if (owner != _owner)
            {
                return;
            }

            _owner = null;
            gameObject.SetActive(false);
        }

        private void Update()
        {
            FollowPointer();
        }

        private void FollowPointer()
        {
            // Pointer position plus the offset: with (16, -16), a pointer at (100, 200) puts the
            // tooltip at (116, 184).
            transform.position = (Vector2)Input.mousePosition + _offset;
        }
    }
}
