/*
 * What Unity's scene and prefab files do for the project's start: make objects and UI widgets, set
 * serialized fields, and give every empty serialized field of an engine type a plain child object
 * of its type, named after the field (without its underscore).
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace VelteTo.Main
{
    internal static class SceneBuilding
    {
        private const BindingFlags FieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>The components that a script finds on its own object (GetComponent in its code).</summary>
        private static readonly Dictionary<Type, Type[]> Siblings = new Dictionary<Type, Type[]>
        {
            [typeof(UI.InventoryItemUIComponent)] = new[] { typeof(CanvasGroup), typeof(UI.HoverTooltipUIComponent) },
            [typeof(UI.ButtonTransitionUIComponent)] = new[] { typeof(CanvasGroup), typeof(Image) },
            [typeof(UI.DamageTextUIComponent)] = new[] { typeof(TMPro.TextMeshProUGUI), typeof(CanvasGroup) },
            [typeof(UI.FocusUIComponent)] = new[] { typeof(TMPro.TextMeshProUGUI) },
            [typeof(UI.InteractionMenuItemUIComponent)] = new[] { typeof(Image) },
            [typeof(UI.QuestLogCellUIComponent)] = new[] { typeof(CanvasGroup), typeof(Image), typeof(UI.ButtonTransitionUIComponent), typeof(Button) },
            [typeof(UI.RecipeCellUIComponent)] = new[] { typeof(Image), typeof(Button) },
            [typeof(UI.SpellEffectCellUIComponent)] = new[] { typeof(UI.HoverTooltipUIComponent) },
            [typeof(UI.ChatUIComponent)] = new[] { typeof(CanvasGroup) },
            [typeof(Components.PlayerMovementIndicatorComponent)] = new[] { typeof(MeshFilter), typeof(MeshRenderer) },
        };

        /// <summary>
        /// A UI object with the script, the components it finds on its own object, the given field
        /// values and its other fields filled.
        /// </summary>
        internal static T Widget<T>(string name, Transform parent, params (string field, object value)[] values) where T : Component
            => (T)Widget(typeof(T), name, parent, values);

        private static Component Widget(Type type, string name, Transform parent, params (string field, object value)[] values)
        {
            GameObject go = NewUI(name, parent);
            foreach (Type sibling in Siblings.TryGetValue(type, out Type[] types) ? types : Type.EmptyTypes)
                if (go.GetComponent(sibling) == null) go.AddComponent(sibling);
            return Fill(Set(go.AddComponent(type), values));
        }

        /// <summary>The object of a serialized field (after Fill).</summary>
        internal static T Get<T>(Component component, string field) => (T)Field(component, field).GetValue(component);

        /// <summary>A child button wired to the action, as a scene wires it.</summary>
        internal static Button WiredButton(string name, Transform parent, UnityEngine.Events.UnityAction action)
        {
            var button = NewUI(name, parent).AddComponent<Button>();
            Wire(button, action);
            return button;
        }

        /// <summary>A new object with a RectTransform (a UI object) under the parent, or a root when parent is null.</summary>
        internal static GameObject NewUI(string name, Transform parent = null)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go;
        }

        internal static GameObject NewObject(string name, Transform parent = null)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>Sets serialized fields by name, as a scene file does.</summary>
        internal static T Set<T>(T target, params (string field, object value)[] values)
        {
            foreach ((string field, object value) in values) EngineHost.SetField(target, field, value);
            return target;
        }

        /// <summary>Wires a button to a method as a scene does (a persistent listener).</summary>
        internal static void Wire(Button button, UnityEngine.Events.UnityAction action)
            => EngineHost.AddPersistentListener(button.onClick, action);

        /// <summary>A PacketListenerComponent that hands the packets of one id to the handler, wired as a scene wires it.</summary>
        internal static void Listen(Transform parent, byte packetId, UnityEngine.Events.UnityAction<Network.Packets.NetworkPacket> handler)
        {
            var listener = NewObject($"PacketListener ({packetId})", parent).AddComponent<Components.PacketListenerComponent>();
            listener._packetId = packetId;
            EngineHost.AddPersistentListener(listener._handler, handler);
        }

        /// <summary>
        /// Gives each empty serialized GameObject, Transform or component field (of the engine, or a
        /// script of the project, itself filled) a child object named after the field; the fields
        /// named in a group become children of that group's (GameObject) field object, as the
        /// widgets of a panel.
        /// </summary>
        internal static T Fill<T>(T component, params (string panel, string[] fields)[] groups) where T : Component
            => (T)FillAll(component, groups);

        private static Component FillAll(Component component, params (string panel, string[] fields)[] groups)
        {
            var parents = new Dictionary<string, Transform>();
            foreach ((string panel, string[] fields) in groups)
            {
                Transform panelTransform = ((GameObject)FillField(component, Field(component, panel), component.transform)).transform;
                foreach (string f in fields) parents[f] = panelTransform;
            }

            for (Type t = component.GetType(); t != null && t.Assembly == typeof(SceneBuilding).Assembly; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(FieldFlags))
                {
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
                    FillField(component, f, parents.TryGetValue(f.Name, out Transform p) ? p : component.transform);
                }
            }

            return component;
        }

        /// <summary>Fills one field as Fill does, under the given parent.</summary>
        internal static void FillOne(Component component, string field, Transform parent) => FillField(component, Field(component, field), parent);

        private static FieldInfo Field(object target, string name)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, FieldFlags);
                if (f != null) return f;
            }

            throw new MissingFieldException(target.GetType().Name, name);
        }

        private static object FillField(Component component, FieldInfo f, Transform parent)
        {
            object current = f.GetValue(component);
            if (current is UnityEngine.Object o && o != null) return current;
            Type type = f.FieldType;
            string name = f.Name.TrimStart('_');
            if (typeof(MonoBehaviour).IsAssignableFrom(type) && type.Assembly == typeof(SceneBuilding).Assembly && !type.IsAbstract)
            {
                Component script = Widget(type, name, parent);
                f.SetValue(component, script);
                return script;
            }

            bool isWidget = type == typeof(GameObject) || type == typeof(Transform) || type == typeof(RectTransform)
                            || typeof(Component).IsAssignableFrom(type) && type.Assembly == typeof(GameObject).Assembly;
            if (!isWidget) return current;

            GameObject child = parent is RectTransform || component.transform is RectTransform ? NewUI(name, parent) : NewObject(name, parent);
            if (type == typeof(TMPro.TMP_Text)) type = typeof(TMPro.TextMeshProUGUI);
            object value = type == typeof(GameObject) ? child
                : typeof(Transform).IsAssignableFrom(type) ? child.transform
                : child.AddComponent(type);
            f.SetValue(component, value);
            return value;
        }
    }
}
