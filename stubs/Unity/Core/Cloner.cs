// Stand-in for Unity's serializer as Instantiate and AddComponent use it: copies the serialized
// fields of a hierarchy's components (references into the clone point into the clone), and gives
// null serializable fields (strings, arrays, lists, [Serializable] classes such as UnityEvents)
// an empty value, as Unity does when it creates a component.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly s_Engine = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> s_Serialized = new Dictionary<Type, FieldInfo[]>();

        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? pos, Quaternion? rot)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                // Objects that are neither GameObjects nor components, such as ScriptableObjects,
                // get a shallow memberwise copy here, so their lists, arrays and class-typed
                // fields stay shared with the original. Unity's Instantiate gives the copy its own
                // serialized data.
                var copy = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
                copy.m_InstanceID = Object.NextId();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone = Shell(srcGo, map);
            foreach (var pair in map.ToList())
                if (pair.Key is Component src) CopyFields(src, (Component)pair.Value, map);
            clone.name = srcGo.name + "(Clone)";

            Transform t = clone.transform;
            if (parent != null) t.SetParent(parent, false);
            if (pos.HasValue) { t.position = pos.Value; t.rotation = rot.Value; }
            else if (parent != null && worldSpace) { t.position = srcGo.transform.position; t.rotation = srcGo.transform.rotation; }
            if (clone.activeInHierarchy) EngineHost.Activate(clone);
            return original is GameObject ? clone : (Object)map[original];
        }

        static GameObject Shell(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            map[src] = go;
            map[src.transform] = go.transform;
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.layer = src.layer; go.tag = src.tag; go.isStatic = src.isStatic;
            foreach (Component c in src.m_Components)
            {
                if (c is Transform) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_GameObject = go;
                go.m_Components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in src.transform.m_Children)
            {
                GameObject childCopy = Shell(child.gameObject, map);
                EngineHost.RemoveRoot(childCopy);
                childCopy.transform.m_Parent = go.transform;
                go.transform.m_Children.Add(childCopy.transform);
            }
            foreach (Component c in go.m_Components)
                if (!(c is Transform)) EngineHost.RegisterCloned(c);
            return go;
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in SerializedFields(src.GetType()))
                f.SetValue(dst, CopyValue(f.GetValue(src), map));
        }

        /// <summary>Fields that Unity's serializer keeps, declared below Component/ScriptableObject.</summary>
        static FieldInfo[] SerializedFields(Type type)
        {
            if (s_Serialized.TryGetValue(type, out var fields)) return fields;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
            {
                bool engine = t.Assembly == s_Engine;
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute)) || f.IsInitOnly && !engine || f.IsLiteral) continue;
                    if (engine || f.IsPublic || f.IsDefined(typeof(SerializeField)) || f.IsDefined(typeof(SerializeReference)))
                        list.Add(f);
                }
            }
            return s_Serialized[type] = list.ToArray();
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType && t.Assembly == s_Engine) return v;
            // Delegate fields are copied here, with targets inside the clone remapped to their
            // copies. Unity does not serialize plain C# delegates, so its clone keeps the field's
            // initial value.
            if (v is Delegate d) return Remap(d, map);
            if (t.IsArray)
            {
                var a = (Array)v;
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map), i);
                return na;
            }
            if (v is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (object e in list) nl.Add(CopyValue(e, map));
                return nl;
            }
            // Every field of a [Serializable] class is copied here, private ones included, and any
            // struct is copied even without [Serializable]. Unity copies only public and
            // [SerializeField] fields, and only of types marked [Serializable].
            if (t.IsDefined(typeof(SerializableAttribute), false) && !t.IsValueType || t.IsValueType)
            {
                object copy = t.IsValueType ? v : Activator.CreateInstance(t, true);
                for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
                    foreach (FieldInfo f in bt.GetFields(Fields))
                        if (!f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute)))
                            f.SetValue(copy, CopyValue(f.GetValue(v), map));
                return copy;
            }
            return v;
        }

        static Delegate Remap(Delegate d, Dictionary<object, object> map)
        {
            Delegate result = null;
            foreach (Delegate part in d.GetInvocationList())
            {
                Delegate p = part;
                if (part.Target is Object target && map.TryGetValue(target, out var mapped))
                    p = Delegate.CreateDelegate(part.GetType(), mapped, part.Method);
                result = Delegate.Combine(result, p);
            }
            return result;
        }

        /// <summary>Gives null serialized strings, arrays, lists and [Serializable] classes an empty value.</summary>
        internal static void FillSerializedDefaults(object obj, int depth = 0)
        {
            if (obj == null || depth > 6 || obj.GetType().Assembly == s_Engine) return;
            IEnumerable<FieldInfo> fields = obj is Object ? SerializedFields(obj.GetType())
                : obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(f => f.IsPublic || f.IsDefined(typeof(SerializeField)));
            foreach (FieldInfo f in fields)
            {
                Type ft = f.FieldType;
                if (f.IsInitOnly || f.GetValue(obj) != null || typeof(Object).IsAssignableFrom(ft)) continue;
                object value = null;
                if (ft == typeof(string)) value = "";
                else if (ft.IsArray) value = Array.CreateInstance(ft.GetElementType(), 0);
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(ft);
                else if (!ft.IsAbstract && !ft.IsInterface && ft.IsClass && ft.IsDefined(typeof(SerializableAttribute), false) && ft.GetConstructor(Type.EmptyTypes) != null)
                {
                    value = Activator.CreateInstance(ft);
                    FillSerializedDefaults(value, depth + 1);
                }
                if (value != null) f.SetValue(obj, value);
            }
        }
    }
}
