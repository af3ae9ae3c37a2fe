/*
 * Displays one dialog line: Init copies the given string into the serialized text component.
 */
using VelteTo.Utility;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VelteTo.Managers;
using VelteTo.Network.Packets;

namespace VelteTo.UI {
    public class DialogLineUIComponent : MonoBehaviour {
        [SerializeField] TMPro.TextMeshProUGUI _text = null;

        public void Init(string line){
            _text.text = line;
        }
    }
}
