// Stand-in for UnityEngine.GameObject: components, active state, layer, tag and the scene it belongs to.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal int m_SceneHandle;
        internal bool m_IsAsset;

        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag in this stub and stored as given, unlike Unity, which
        /// throws when the tag is not defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool isStatic { get; set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Array.Empty<Type>()) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_IsAsset = EngineHost.BuildingAssets;
            m_SceneHandle = SceneManager.GetActiveScene().handle;
            bool rect = components.Contains(typeof(RectTransform));
            m_Transform = rect ? new RectTransform() : new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            EngineHost.AddRoot(this);
            foreach (Type t in components)
                if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }

        public GameObject gameObject => this;
        public Transform transform => m_Transform;
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => m_ActiveSelf && (m_Transform.parent is null || m_Transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            bool now = activeInHierarchy;
            if (!was && now) EngineHost.Activate(this);
            else if (was && !now) EngineHost.Deactivate(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return m_Transform;
            if (type == typeof(RectTransform))
            {
                if (m_Transform is RectTransform r) return r;
                var rt = new RectTransform();
                rt.TakeOver(m_Transform);
                m_Components[m_Components.IndexOf(m_Transform)] = rt;
                m_Transform = rt;
                return rt;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            Cloner.FillSerializedDefaults(c);
            m_Components.Add(c);
            EngineHost.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => m_Components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.m_Destroyed);
        public T[] GetComponents<T>() => m_Components.Where(c => c is T && !c.m_Destroyed).Cast<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();

        internal IEnumerable<object> GetComponentsInChildren(Type type, bool includeInactive)
        {
            foreach (Transform t in m_Transform.SelfAndDescendants())
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                foreach (Component c in t.gameObject.m_Components.ToList())
                    if (type.IsInstanceOfType(c) && !c.m_Destroyed) yield return c;
            }
        }

        /// <summary>
        /// Only exact names are compared here, so a path such as "Parent/Child" finds nothing in
        /// this stub, unlike Unity, where a name containing '/' is walked through the hierarchy
        /// like a path.
        /// </summary>
        public static GameObject Find(string name)
            => EngineHost.Roots.SelectMany(r => r.transform.SelfAndDescendants()).Select(t => t.gameObject).FirstOrDefault(g => g.name == name && g.activeInHierarchy);

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = Mesh.Primitive(type);
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            switch (type)
            {
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule: go.AddComponent<CapsuleCollider>(); break;
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                // A Cylinder falls into this default branch and gets a MeshCollider in this stub,
                // unlike Unity, whose cylinder primitive comes with a CapsuleCollider; only Plane
                // and Quad get a MeshCollider there.
                default: go.AddComponent<MeshCollider>().sharedMesh = go.GetComponent<MeshFilter>().sharedMesh; break;
            }
            return go;
        }

        internal void SetSceneRecursively(int handle)
        {
            foreach (Transform t in m_Transform.SelfAndDescendants()) t.gameObject.m_SceneHandle = handle;
        }

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            if (activeInHierarchy) EngineHost.Deactivate(this);
            foreach (Transform child in m_Transform.m_Children.ToList()) child.gameObject.DestroyNow();
            foreach (Component c in m_Components.ToList()) EngineHost.ComponentDestroyed(c);
            m_Transform.parent?.m_Children.Remove(m_Transform);
            m_Transform.m_Parent = null;
            EngineHost.RemoveRoot(this);
            foreach (Component c in m_Components) c.m_Destroyed = true;
            m_Destroyed = true;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal Type m_Type0, m_Type1, m_Type2;
        /// <summary>
        /// Only the one-type constructor exists in this stub, so m_Type1 and m_Type2 always stay
        /// null, unlike Unity, which also offers constructors naming two or three required types.
        /// </summary>
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
}
