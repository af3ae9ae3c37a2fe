using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace VelteTo.UI
{
    public class CharacterEditCellUIComponent : MonoBehaviour
    {

        // Use this for initialization
        void Start() {
        }

        // Update is called once per frame
        void Update() {
        }
    }
}
