// Stand-in for UnityEngine.JsonUtility over System.Text.Json, with Unity's rules: an object is
// read into its public and [SerializeField] fields (properties, static, readonly and
// [NonSerialized] fields are left out), enums as numbers, and fields that the JSON does not name
// keep the value the constructor gave them. References to engine objects and delegates are left
// out (Unity writes an instance id there, meaningless outside the editor).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions s_Compact = new JsonSerializerOptions
        {
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
            TypeInfoResolver = new FieldResolver(),
        };

        public static T FromJson<T>(string json) => FromJson(json, typeof(T)) is T t ? t : default;

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            try { return JsonSerializer.Deserialize(json, type, s_Compact); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }

        /// <summary>Contracts of Unity's serializer: classes and structs by their serialized fields.</summary>
        sealed class FieldResolver : IJsonTypeInfoResolver
        {
            readonly DefaultJsonTypeInfoResolver m_Default = new DefaultJsonTypeInfoResolver();

            public JsonTypeInfo GetTypeInfo(Type type, JsonSerializerOptions options)
            {
                if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(object)
                    || type.IsInterface || typeof(IEnumerable).IsAssignableFrom(type) || Nullable.GetUnderlyingType(type) != null)
                    return m_Default.GetTypeInfo(type, options);
                JsonTypeInfo info = JsonTypeInfo.CreateJsonTypeInfo(type, options);
                if (info.Kind != JsonTypeInfoKind.Object) return m_Default.GetTypeInfo(type, options);
                if (!type.IsAbstract) info.CreateObject = () => Activator.CreateInstance(type, true);
                var chain = new List<Type>();
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
                foreach (FieldInfo f in chain.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))
                        || typeof(Object).IsAssignableFrom(f.FieldType) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    JsonPropertyInfo p = info.CreateJsonPropertyInfo(f.FieldType, f.Name);
                    p.Set = f.SetValue;
                    info.Properties.Add(p);
                }
                return info;
            }
        }
    }
}
