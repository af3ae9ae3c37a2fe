/*
 * Logs out when the attached button is clicked: it disconnects from the server, then loads the
 * menu scene.
 */
using VelteTo.Main;
using VelteTo.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace VelteTo.UI
{
    public class LogoutButtonUIComponent : MonoBehaviour
    {
        Button _button;

        private void Awake()
        {
            _button = GetComponent<Button>();
        }

        /// <summary>
        /// The listener is added in Start, after Awake has fetched the Button.
        /// </summary>
        private void Start()
        {
            _button.onClick.AddListener(() =>
            {
                var networkManager = Utility.UnitySingleton<NetworkManager>.Instance;
                networkManager.Disconnect();

                var sceneManager = Utility.UnitySingleton<SceneManager>.Instance;
                sceneManager.LoadMenuScene();
            });
        }
    }
}
