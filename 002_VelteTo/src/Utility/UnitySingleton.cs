/*
 * Base of the managers: one instance of T, found through Instance. An ExistsInScene manager is the
 * object of the loaded scene; when a scene brings its own, it replaces the one kept from an earlier
 * scene. A LoadedFromResources manager is made on first use from the Resources prefab that the
 * attribute names (or as a new object when there is no such prefab) and, belonging to no scene,
 * is kept for the whole run.
 */
using System.Reflection;
using UnityEngine;
using VelteTo.Attributes;

namespace VelteTo.Utility
{
    public abstract class UnitySingleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T s_instance;

        private static UnitySingletonAttribute Attribute => typeof(T).GetCustomAttribute<UnitySingletonAttribute>();

        public static bool InstanceExists => s_instance != null;

        public static T Instance
        {
            get
            {
                if (s_instance != null)
                {
                    return s_instance;
                }

                UnitySingletonAttribute attribute = Attribute;
                if (attribute.SingletonType == UnitySingletonAttribute.Type.ExistsInScene)
                {
                    s_instance = FindObjectOfType<T>();
                }
                else
                {
                    GameObject prefab = UnityEngine.Resources.Load<GameObject>(attribute.SceneName ?? typeof(T).Name);
                    GameObject obj = prefab != null ? Instantiate(prefab) : new GameObject(typeof(T).Name, typeof(T));
                    obj.name = typeof(T).Name;
                    s_instance = obj.GetComponent<T>();
                }

                return s_instance;
            }
        }

        public abstract void Initialize();

        private void Awake()
        {
            if (s_instance != null && s_instance != this)
            {
                DestroyImmediate(s_instance.gameObject);
            }

            s_instance = this as T;

            UnitySingletonAttribute attribute = Attribute;
            if (attribute.DontDestroyOnLoad || attribute.SingletonType == UnitySingletonAttribute.Type.LoadedFromResources)
            {
                DontDestroyOnLoad(gameObject);
            }
        }
    }
}
