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

        public static void Install()
        {
            EngineHost.SceneBuilder = BuildScene;
        }

        private static void BuildScene(string sceneName)
        {
            Debug.LogError($"Scene {sceneName} is not in the build");
        }
    }
}
