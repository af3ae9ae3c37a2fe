/*
 * The project's start: what Unity's scenes, prefabs, Resources folders and project settings hold,
 * written as code. Install names the scene builder and fills the Resources registry; the stand-in
 * player then loads the first scene, MainMenu.
 */
using UnityEngine;

namespace VelteTo.Main
{
    public static class ProjectStart
    {
        public const string FirstScene = "MainMenu";

        private static bool s_assetsRegistered;

        /// <summary>Names the scene builder and fills the Resources registry (again after EngineHost.Reset).</summary>
        public static void Install()
        {
            EngineHost.SceneBuilder = BuildScene;
            if (!s_assetsRegistered || UnityEngine.Resources.Load<GameObject>("NetworkManager") == null)
            {
                Assets.Register();
                s_assetsRegistered = true;
            }
        }

        private static void BuildScene(string sceneName)
        {
            switch (sceneName)
            {
                case "MainMenu": MainMenuScene.Build(); break;
                case "CharacterCreator": CharacterCreatorScene.Build(); break;
                case "Game": GameScene.Build(); break;
                default: Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings"); break;
            }
        }
    }
}
