// Stands in for UnityEngine.Events: UnityEvent calls its listeners on Invoke.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public abstract class UnityEventBase
    {
        internal List<UnityAction> listeners = new List<UnityAction>();
        public void RemoveAllListeners() => listeners.Clear();

        // The event of an instantiated copy: its own list, a call to a method of an object of the copied tree calling the copy's,
        // also a call with its argument (a lambda over such an object), as a persistent call's target and argument are copied.
        internal UnityEventBase Copy(Dictionary<Object, Object> map)
        {
            var copy = (UnityEventBase)MemberwiseClone();
            copy.listeners = listeners.ConvertAll(l =>
            {
                object target = Remap(l.Target, map);
                return ReferenceEquals(target, l.Target) ? l : (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), target, l.Method);
            });
            return copy;
        }

        static object Remap(object target, Dictionary<Object, Object> map)
        {
            if (target is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            if (target == null || !target.GetType().IsDefined(typeof(CompilerGeneratedAttribute), false)) return target;
            object closure = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, null);
            bool remapped = false;
            foreach (var f in target.GetType().GetFields())
                if (f.GetValue(target) is Object v && map.TryGetValue(v, out var m))
                {
                    f.SetValue(closure, m);
                    remapped = true;
                }
            return remapped ? closure : target;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void Invoke()
        {
            foreach (var call in listeners.ToArray()) call();
        }
    }
}
