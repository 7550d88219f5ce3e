// Stands in for UnityEngine.SceneManagement: a scene is a builder the host registers; loading one destroys what is not
// kept with DontDestroyOnLoad, then runs the builder (at the end of the frame, as Unity does).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>(StringComparer.OrdinalIgnoreCase);
        static Scene active;
        static string pending;
        static AsyncOperation pendingOperation;

        // For the host: the scene of that name is made by build().
        public static void Register(string name, Action build) => builders[name] = build;

        public static Scene GetActiveScene() => active;
        public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName);
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            if (!builders.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            pending = sceneName;
            return pendingOperation = new AsyncOperation { progress = 0.9f };
        }

        internal static void LoadPending()
        {
            if (pending == null || !pendingOperation.allowSceneActivation) return;
            var name = pending;
            var operation = pendingOperation;
            pending = null;
            foreach (var go in Engine.objects.Where(g => g.transform.parent is null && !g.dontDestroy).ToList()) Engine.DestroyNow(go);
            active = new Scene { name = name };
            try { builders[name](); }
            catch (Exception e) { Debug.LogException(e); }
            operation.progress = 1;
            operation.isDone = true;
        }
    }
}
