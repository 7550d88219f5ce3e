// Stands in for the Unity player loop and UnityEngine.Time: the host and tests drive frames with Engine.Frame/RunUntil/Quit (Engine is not a Unity type).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        internal sealed class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public float due, repeat;
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invocations = new List<Invocation>();
        static readonly List<(Object obj, float time)> destroys = new List<(Object, float)>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static double lastFrame;
        static float fixedTime;
        static bool quitRequested;

        // One frame, in Unity's order: Start, FixedUpdate (per fixed step), Update, Invoke, coroutines, LateUpdate, destroys, scene loads.
        public static void Frame()
        {
            SceneManagement.SceneManager.LoadPending();
            double now = clock.Elapsed.TotalSeconds;
            Time.Advance((float)(now - lastFrame));
            lastFrame = now;
            foreach (var b in behaviours.Where(b => !b.started).ToList())
                if (b && b.isActiveAndEnabled && !b.started)
                {
                    b.started = true;
                    Call(b, "Start");
                }
            while (fixedTime + Time.fixedDeltaTime <= Time.time)
            {
                fixedTime += Time.fixedDeltaTime;
                float delta = Time.deltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                CallAll("FixedUpdate");
                Time.deltaTime = delta;
            }
            CallAll("Update");
            foreach (var i in invocations.Where(i => i.due <= Time.time).ToList())
            {
                if (i.repeat < 0) invocations.Remove(i);
                else i.due += Math.Max(i.repeat, 0.0001f);
                if (i.owner && !Call(i.owner, i.method)) Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
            }
            foreach (var c in coroutines.ToList())
                if (!c.done && c.resumeAt <= Time.time) c.Step();
            coroutines.RemoveAll(c => c.done);
            CallAll("LateUpdate");
            foreach (var d in destroys.Where(d => d.time <= Time.time).ToList())
            {
                destroys.Remove(d);
                DestroyNow(d.obj);
            }
            SceneManagement.SceneManager.LoadPending();
        }

        // Runs frames of about 16 ms until done() holds (true), the time runs out or the application quits (false).
        public static bool RunUntil(Func<bool> done, float timeoutSeconds)
        {
            quitRequested = false;
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                if (quitRequested || watch.Elapsed.TotalSeconds > timeoutSeconds) return false;
                double start = clock.Elapsed.TotalMilliseconds;
                Frame();
                int rest = 16 - (int)(clock.Elapsed.TotalMilliseconds - start);
                if (rest > 0) Thread.Sleep(rest);
            }
            return true;
        }

        // What Unity does on quitting: OnApplicationQuit on every behaviour, then every object is destroyed.
        public static void Quit()
        {
            quitRequested = true;
            foreach (var b in behaviours.ToList()) Call(b, "OnApplicationQuit");
            foreach (var go in objects.Where(g => g.transform.parent is null).ToList()) DestroyNow(go);
        }

        static void CallAll(string name)
        {
            foreach (var b in behaviours.Where(b => b.started).ToList())
                if (b && b.isActiveAndEnabled) Call(b, name);
        }

        static readonly ConcurrentDictionary<(Type, string, bool), MethodInfo> methods = new ConcurrentDictionary<(Type, string, bool), MethodInfo>();

        // The method of that name declared on the component's class or its bases, private ones too.
        internal static MethodInfo FindMethod(Type type, string name, bool oneArgument) => methods.GetOrAdd((type, name, oneArgument), k =>
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length == (oneArgument ? 1 : 0)) return m;
            return null;
        });

        // Calls a method by name, logging what it throws as Unity does; false when there is no such method.
        internal static bool Call(MonoBehaviour b, string name)
        {
            var m = FindMethod(b.GetType(), name, false);
            if (m == null) return false;
            try { m.Invoke(b, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return true;
        }

        internal static void Wake(MonoBehaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                Call(b, "Awake");
            }
            if (b.enabled && b) Call(b, "OnEnable");
        }

        // The GameObject's tree became active (Awake, OnEnable) or inactive (OnDisable, coroutines stop).
        internal static void Activate(GameObject go, bool active)
        {
            foreach (var c in go.components.ToList())
                if (c is MonoBehaviour b && b)
                {
                    if (active) Wake(b);
                    else
                    {
                        StopCoroutines(x => x.owner == b);
                        if (b.enabled && b.awoken) Call(b, "OnDisable");
                    }
                }
            foreach (var t in go.transform.children.ToList())
                if (t.gameObject.activeSelf) Activate(t.gameObject, active);
        }

        internal static void StopCoroutines(Func<Coroutine, bool> which)
        {
            foreach (var c in coroutines.Where(which).ToList()) c.done = true;
        }

        internal static void Destroy(Object obj, float t)
        {
            if (obj) destroys.Add((obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            // A Transform is silently skipped here; Unity logs an error rather than destroying a
            // Transform.
            if (!obj || obj is Transform) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) Activate(go, false);
                foreach (var t in go.transform.children.ToList()) DestroyNow(t.gameObject);
                foreach (var c in go.components.ToList()) Remove(c, false);
                go.transform.parent?.children.Remove(go.transform);
                objects.Remove(go);
            }
            else if (obj is Component c)
            {
                Remove(c, c is MonoBehaviour b && b.enabled && b.awoken && c.gameObject.activeInHierarchy);
                c.gameObject.components.Remove(c);
            }
            obj.destroyed = true;
        }

        static void Remove(Component c, bool disable)
        {
            if (c is MonoBehaviour b)
            {
                if (disable) Call(b, "OnDisable");
                StopCoroutines(x => x.owner == b);
                invocations.RemoveAll(i => i.owner == b);
                if (b.awoken) Call(b, "OnDestroy");
                behaviours.Remove(b);
            }
            c.destroyed = true;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; private set; }
        public static float smoothDeltaTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1;

        // Wall-clock time since the last frame, capped at a third of a second and scaled, as Unity does.
        internal static void Advance(float realDelta)
        {
            deltaTime = Math.Min(realDelta, 1 / 3f) * timeScale;
            time += deltaTime;
            smoothDeltaTime = smoothDeltaTime == 0 ? deltaTime : smoothDeltaTime * 0.8f + deltaTime * 0.2f;
        }
    }
}
