/*
 * On Start, writes a one-time banner with the application build version and the network protocol
 * version into the attached TextMeshPro text.
 */
using VelteTo.Managers;
using UnityEngine;

namespace VelteTo.UI
{
    public class AlphaNoticeTextUIComponent : MonoBehaviour
    {
        void Start()
        {
            gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = $"GALREVIA ALPHA (Build {Application.version}, Protocol {NetworkManager.ProtocolVersion})";
        }

    }
}
