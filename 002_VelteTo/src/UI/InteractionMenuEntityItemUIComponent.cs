/*
 * A button row in the interaction menu that shows an entity name and runs the supplied action when
 * clicked.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VelteTo.UI
{
    public class InteractionMenuEntityItemUIComponent : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _nameText = null!;
        [SerializeField] private Button _button = null!;

        public void Initialize(string entName, System.Action onClick)
        {
            _nameText.text = entName;

            // Clearing the earlier listeners lets a reused row be initialized again without
            // stacking old callbacks.
            _button.onClick.RemoveAllListeners();
            _button.onClick.AddListener(() => onClick?.Invoke());
        }
    }
}
