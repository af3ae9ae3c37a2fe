/*
 * The MainMenu scene: the persistent managers (scene fader, audio, UI, world with its terrain and
 * its map tile and item icon renderers), the main camera, the event system and the menu canvas
 * with the connect, download, login and news panels and the options window.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VelteTo.Managers;
using VelteTo.UI;
using static VelteTo.Main.SceneBuilding;

namespace VelteTo.Main
{
    internal static class MainMenuScene
    {
        internal static void Build()
        {
            Shared.SceneManager();
            Shared.AudioManager();
            NewObject("UIManager").AddComponent<UIManager>();
            Camera camera = Shared.MainCamera();
            Shared.EventSystem();
            Shared.WorldManager();

            Canvas canvas = NewUI("MainMenu").AddComponent<Canvas>();
            var options = Shared.OptionsWindow(canvas.transform);
            var menu = canvas.gameObject.AddComponent<MainMenuUIComponent>();
            Set(menu, ("_optionsUI", options), ("_cameraTransform", camera.transform));
            Fill(menu,
                ("_statusPanelGameObject", new[] { "_statusText", "_errorText" }),
                ("_connectPanelGameObject", new[] { "_hostField", "_connectButton" }),
                ("_progressPanelGameObject", new[] { "_progressSlider", "_progressBarText", "_downloadTypeText" }),
                ("_loginPanelGameObject", new[] { "_loginButton", "_registerButton", "_usernameField", "_passwordField", "_playerCountText" }),
                ("_newsPanelGameObject", new[] { "_newsText" }),
                ("_renderPreviewPanel", new[] { "_renderPreviewImage" }));

            GameObject notice = NewUI("AlphaNoticeText", canvas.transform);
            notice.AddComponent<TextMeshProUGUI>();
            notice.AddComponent<AlphaNoticeTextUIComponent>();
        }
    }
}
