// Stands in for UnityEngine.Object: names, Unity's "fake null" for destroyed objects, Instantiate (serialized lists, objects and events copied; each copy its own instance id), Destroy, DontDestroyOnLoad.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        int id = Interlocked.Increment(ref lastId);
        string objectName;
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        public int GetInstanceID() => id;

        public override string ToString() => name + " (" + GetType().FullName + ")";
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => id;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;

        public static Object Instantiate(Object original) => Clone(original);
        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var clone = (T)Clone(original);
            var t = clone is GameObject g ? g.transform : ((Component)(Object)clone).transform;
            t.position = position;
            t.rotation = rotation;
            return clone;
        }

        public static void Destroy(Object obj) => Engine.Destroy(obj, 0);
        public static void Destroy(Object obj, float t) => Engine.Destroy(obj, t);
        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
        public static void DestroyObject(Object obj) => Engine.Destroy(obj, 0);

        public static void DontDestroyOnLoad(Object target)
        {
            // Marks the root of the target's hierarchy, so a call on a child keeps its whole tree.
            // Unity only keeps root objects, or components on them, and warns for a child.
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go) go.transform.root.gameObject.dontDestroy = true;
        }

        // Clones a GameObject with its components and children (the root gets "(Clone)"), and any other
        // object field by field; fields that point inside the cloned tree are pointed at the copies.
        static Object Clone(Object original)
        {
            var go = original as GameObject ?? (original as Component)?.gameObject;
            if (go is null)
            {
                // An object that is neither a GameObject nor a component is copied field by field,
                // so lists and other reference fields stay shared with the original. Unity's
                // Instantiate copies serialized data into the clone.
                var copy = (Object)original.MemberwiseClone();
                copy.id = Interlocked.Increment(ref lastId);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var root = CloneTree(go, null, map);
            root.name = go.name + "(Clone)";
            foreach (var c in map.Values)
                if (c is MonoBehaviour)
                    for (var t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
                        foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                            if (f.GetValue(c) is Object o && map.TryGetValue(o, out var mapped)) f.SetValue(c, mapped);
                            else if (f.GetValue(c) is Events.UnityEventBase e) f.SetValue(c, e.Copy(map));
                            else if (Serialized(f)) f.SetValue(c, CopyValue(f.GetValue(c), map, 0));
            if (root.activeInHierarchy) Engine.Activate(root, true);
            return map[original];
        }

        static bool Serialized(FieldInfo f) => !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));

        // As Unity's serialization copies them: lists, arrays and the game's [Serializable] objects are
        // copied (ten levels deep at most), and references into the cloned tree point at the copies.
        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null || v is string || depth > 10) return v;
            if (v is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            Type type = v.GetType();
            // Arrays of primitive elements are returned as they are, so the clone shares the
            // original's array. Unity's serialization gives the clone its own copy.
            if (v is Array a && a.Rank == 1 && !type.GetElementType().IsPrimitive)
            {
                Array array = Array.CreateInstance(type.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) array.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (System.Collections.IList)Activator.CreateInstance(type);
                foreach (object item in (System.Collections.IList)v) list.Add(CopyValue(item, map, depth + 1));
                return list;
            }
            if (!type.IsClass || !type.IsDefined(typeof(SerializableAttribute), false) || (type.Namespace ?? "").StartsWith("UnityEngine") || (type.Namespace ?? "").StartsWith("System"))
                return v;
            object copy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(v, null);
            foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (Serialized(f)) f.SetValue(copy, CopyValue(f.GetValue(v), map, depth + 1));
            return copy;
        }

        static GameObject CloneTree(GameObject go, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(go.name, go.activeSelf, null, true) { tag = go.tag };
            map[go] = copy;
            foreach (var c in go.components)
            {
                var cc = (Component)c.MemberwiseClone();
                cc.id = Interlocked.Increment(ref lastId);
                if (cc is Transform t)
                {
                    t.children = new List<Transform>();
                    t.parentTransform = parent;
                    parent?.children.Add(t);
                }
                if (cc is MonoBehaviour mb) mb.ResetState();
                copy.Attach(cc);
                map[c] = cc;
            }
            foreach (var child in go.transform.children) CloneTree(child.gameObject, copy.transform, map);
            return copy;
        }
    }
}
