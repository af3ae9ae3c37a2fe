/*
 * Settings menu that shows the client and network protocol versions on start and, on log out,
 * disconnects from the server before loading the menu scene.
 */
using VelteTo.Managers;
using VelteTo.Utility;
using TMPro;
using UnityEngine;

namespace VelteTo.UI
{
    public class SettingsMenuUIComponent : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _versionText;

        public void LogOut()
        {
            UnitySingleton<NetworkManager>.Instance.Disconnect();
            UnitySingleton<SceneManager>.Instance.LoadMenuScene();
        }

        private void Start()
        {
            _versionText.text = $"Client v{Application.version}\nProtocol v{NetworkManager.ProtocolVersion}";
        }

    }
}
