/*
 * Tells UnitySingleton how a manager's one instance is found: as the object of the loaded scene, or
 * made from the Resources prefab of the given name; and whether it stays when another scene loads.
 */
using System;

namespace VelteTo.Attributes
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public class UnitySingletonAttribute : Attribute
    {
        public enum Type
        {
            ExistsInScene,
            LoadedFromResources,
        }

        public Type SingletonType { get; }
        public bool DontDestroyOnLoad { get; }
        /// <summary>For LoadedFromResources, the Resources path of the prefab.</summary>
        public string SceneName { get; }
        public bool AdditiveLoad { get; }

        public UnitySingletonAttribute(Type type, bool dontDestroyOnLoad = true, string sceneName = null, bool additiveLoad = false)
        {
            SingletonType = type;
            DontDestroyOnLoad = dontDestroyOnLoad;
            SceneName = sceneName;
            AdditiveLoad = additiveLoad;
        }
    }
}
