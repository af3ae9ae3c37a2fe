// Stand-in for UnityEngine.SceneManagement and UnityEngine.Resources. A scene is built by the
// project's start (EngineHost.SceneBuilder); Resources reads the registry the start fills.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene : IEquatable<Scene>
    {
        internal const int DontDestroyOnLoadHandle = -1;
        readonly int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }
        public int handle => m_Handle;
        public string name => SceneManager.NameOf(m_Handle);
        public bool Equals(Scene other) => m_Handle == other.m_Handle;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => m_Handle;
    }

    public static class SceneManager
    {
        static readonly Dictionary<int, string> s_Names = new Dictionary<int, string> { [0] = "", [Scene.DontDestroyOnLoadHandle] = "DontDestroyOnLoad" };
        static int s_Active;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        public static Scene GetActiveScene() => new Scene(s_Active);

        /// <summary>Loads the scene at the start of the next frame, as Unity does.</summary>
        public static void LoadScene(string sceneName) => EngineHost.LoadScene(sceneName);

        internal static string NameOf(int handle) => s_Names.TryGetValue(handle, out var n) ? n : "";

        internal static Scene BeginScene(string name)
        {
            Scene old = GetActiveScene();
            s_Active = s_Names.Keys.Max() + 1;
            s_Names[s_Active] = name;
            if (old.handle != 0) sceneUnloaded?.Invoke(old);
            return GetActiveScene();
        }

        internal static void RaiseSceneLoaded(Scene scene)
        {
            // Handlers always receive LoadSceneMode.Single in this stub, unlike Unity, which
            // passes the mode the scene was loaded with.
            foreach (UnityAction<Scene, LoadSceneMode> handler in sceneLoaded?.GetInvocationList() ?? Array.Empty<Delegate>())
            {
                try { handler(scene, LoadSceneMode.Single); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal static void ResetScenes()
        {
            s_Active = 0;
            s_Names.Clear();
            s_Names[0] = ""; s_Names[Scene.DontDestroyOnLoadHandle] = "DontDestroyOnLoad";
            sceneLoaded = null; sceneUnloaded = null;
        }
    }
}

namespace UnityEngine
{
    public static class Resources
    {
        static Object AsType(Object o, Type type)
        {
            if (type.IsInstanceOfType(o)) return o;
            if (o is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return null;
        }

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type systemTypeInstance)
            => EngineHost.ResourceEntries.Where(e => e.path == path).Select(e => AsType(e.asset, systemTypeInstance)).FirstOrDefault(o => o != null);

        /// <summary>Everything registered under the folder path (and its subfolders) that is of type T.</summary>
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string prefix = path.TrimEnd('/') + "/";
            return EngineHost.ResourceEntries.Where(e => path.Length == 0 || e.path == path || e.path.StartsWith(prefix))
                .Select(e => AsType(e.asset, systemTypeInstance)).Where(o => o != null).ToArray();
        }
    }
}
