/*
 * A pause-menu window whose buttons resume play, switch to the options window, log out to the menu
 * scene or quit the application.
 */
using VelteTo.Managers;
using VelteTo.Utility;
using UnityEngine;
using UnityEngine.EventSystems;

namespace VelteTo.UI
{
    public class EscapeMenuUIComponent : WindowUIComponent
    {
        private UIManager _uiManager;

        public override void CloseRequest()
        {
            Close();
        }

        public override void OnDrop(PointerEventData eventData)
        {
            return;
        }

        /// <summary>
        /// The UI manager is looked up on the first open, so the click handlers rely on Open having
        /// run before them.
        /// </summary>
        public override void Open()
        {
            if (_uiManager == null)
                _uiManager = UnitySingleton<UIManager>.Instance;
            base.Open();
        }

        /// <summary>
        /// Closes this window before opening the options window, so the two menus are never shown
        /// together.
        /// </summary>
        public void OnClickOptions()
        {
            _uiManager.CloseWindow(this);
            _uiManager.OpenWindow(_uiManager.OptionsUI!);
        }

        public void OnClickLogOut()
        {
            UnitySingleton<NetworkManager>.Instance.Disconnect();
            UnitySingleton<SceneManager>.Instance.LoadMenuScene();
        }

        public void OnClickQuit()
        {
            Application.Quit();
        }

        public void OnClickResume()
        {
            _uiManager.CloseWindow(this);
        }
    }
}
