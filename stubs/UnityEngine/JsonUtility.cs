// Stands in for UnityEngine.JsonUtility with Unity's rules, on Newtonsoft.Json: public and [SerializeField] fields only,
// of [Serializable] types, lists and arrays; enums as numbers; no properties, dictionaries or DateTime; null strings,
// lists and objects written empty. Also Unity's filling of a new component's serialized fields.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
        };

        public static string ToJson(object obj) => obj == null ? "" : JsonConvert.SerializeObject(obj, settings);
        // Null or empty text gives the default, as in Unity.
        public static T FromJson<T>(string json) => string.IsNullOrEmpty(json) ? default : JsonConvert.DeserializeObject<T>(json, settings);
        public static void FromJsonOverwrite(string json, object objectToOverwrite) => JsonConvert.PopulateObject(json, objectToOverwrite, settings);

        sealed class UnityContractResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
                Serialized.Fields(objectType).Where(f => Serialized.Supported(f.FieldType, false)).Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                p.ValueProvider = new EmptyForNull((FieldInfo)member, p.ValueProvider);
                return p;
            }
        }

        sealed class EmptyForNull : IValueProvider
        {
            readonly FieldInfo field;
            readonly IValueProvider inner;

            public EmptyForNull(FieldInfo field, IValueProvider inner) { this.field = field; this.inner = inner; }

            public void SetValue(object target, object value) => inner.SetValue(target, value);
            public object GetValue(object target) => inner.GetValue(target) ?? (field.FieldType == field.DeclaringType ? null : Serialized.Empty(field.FieldType));
        }
    }

    // Which fields Unity serializes, and the empty values it gives them instead of null.
    static class Serialized
    {
        internal static IEnumerable<FieldInfo> Fields(Type type)
        {
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(MonoBehaviour); t = t.BaseType) chain.Insert(0, t);
            return chain.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly);
        }

        // Strings, numbers, enums, [Serializable] classes of the game's own, and one-level lists or arrays of them
        // (with Unity objects too when those count).
        internal static bool Supported(Type t, bool unityObjects)
        {
            var element = t.IsArray && t.GetArrayRank() == 1 ? t.GetElementType() : IsList(t) ? t.GetGenericArguments()[0] : null;
            if (element != null) return !element.IsArray && !IsList(element) && Supported(element, unityObjects);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || unityObjects && typeof(Object).IsAssignableFrom(t) ||
                t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericType && !typeof(Object).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System");
        }
        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        internal static object Empty(Type t) =>
            t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) :
            t.IsValueType || t.IsAbstract || typeof(Object).IsAssignableFrom(t) || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null
                ? null : Activator.CreateInstance(t, true);

        // What Unity does to a new component: no serialized string, list, array or [Serializable] object is left null.
        internal static void Fill(object o, int depth = 0)
        {
            if (depth > 7) return;
            foreach (var f in Fields(o.GetType()))
                if (!f.FieldType.IsValueType && f.GetValue(o) == null && Supported(f.FieldType, true) && Empty(f.FieldType) is object v)
                {
                    f.SetValue(o, v);
                    Fill(v, depth + 1);
                }
        }
    }
}
