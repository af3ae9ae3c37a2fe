/*
 * Component whose Start and Update methods are empty, so it adds no behaviour.
 */
using UnityEngine;

namespace VelteTo.UI
{
    public class CharacterCreationErrorUIComponent : MonoBehaviour
    {
        void Start()
        {
        }

        void Update()
        {
        }
    }
}
