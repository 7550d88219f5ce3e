// Stands in for UnityEngine.Events: UnityEvent calls its listeners on Invoke.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public abstract class UnityEventBase
    {
        internal List<UnityAction> listeners = new List<UnityAction>();
        public void RemoveAllListeners() => listeners.Clear();

        // The event of an instantiated copy: its own list, a call to a method of an object of the copied tree calling the copy's.
        internal UnityEventBase Copy(Dictionary<Object, Object> map)
        {
            var copy = (UnityEventBase)MemberwiseClone();
            copy.listeners = listeners.ConvertAll(l => l.Target is Object o && map.TryGetValue(o, out var mapped) ? (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), mapped, l.Method) : l);
            return copy;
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
