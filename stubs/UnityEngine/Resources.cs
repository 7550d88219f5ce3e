// Stands in for UnityEngine.Resources, TextAsset and ResourceRequest: text assets are files under Assets/Resources, prefabs those the host registered, other assets blank placeholders.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Resources
    {
        static readonly string[] textExtensions = { ".xml", ".txt", ".json", ".bytes" };

        // $CAMPING_RESOURCES, else the first Assets/Resources found above the current or the program's folder.
        static readonly Lazy<string> root = new Lazy<string>(() => Environment.GetEnvironmentVariable("CAMPING_RESOURCES") ??
            new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory }.Select(FindUpward).FirstOrDefault(d => d != null));

        static string FindUpward(string dir)
        {
            for (var d = new DirectoryInfo(dir); d != null; d = d.Parent)
                if (Directory.Exists(Path.Combine(d.FullName, "Assets", "Resources"))) return Path.Combine(d.FullName, "Assets", "Resources");
            return null;
        }

        // The prefabs that the host dressed for a path, as Unity's build holds them under Resources.
        static readonly System.Collections.Generic.Dictionary<string, Object> prefabs = new System.Collections.Generic.Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        public static void Register(string path, Object asset) => prefabs[path] = asset;

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path) => Load(path, typeof(Object));

        // A prefab the host registered at that path; a TextAsset from the file at that path (letter case ignored), null when there is none; any other type a blank
        // object named after the path (an untyped load that finds no text file is taken for a prefab).
        public static Object Load(string path, Type systemTypeInstance)
        {
            string name = Path.GetFileName(path);
            if (prefabs.TryGetValue(path, out Object prefab) && prefab && systemTypeInstance.IsInstanceOfType(prefab)) return prefab;
            if (systemTypeInstance == typeof(TextAsset) || systemTypeInstance == typeof(Object))
            {
                string file = FindFile(path);
                if (file != null) return new TextAsset { name = name, text = File.ReadAllText(file) };
                if (systemTypeInstance == typeof(TextAsset)) return null;
            }
            if (systemTypeInstance == typeof(Object) || systemTypeInstance == typeof(GameObject)) return new GameObject(name, true, new Transform(), false);
            var asset = (Object)Activator.CreateInstance(systemTypeInstance, true);
            asset.name = name;
            return asset;
        }

        static string FindFile(string path)
        {
            string dir = root.Value;
            var parts = path.Split('/');
            for (int i = 0; i < parts.Length - 1 && dir != null; i++)
                dir = Directory.EnumerateDirectories(dir).FirstOrDefault(d => string.Equals(Path.GetFileName(d), parts[i], StringComparison.OrdinalIgnoreCase));
            if (dir == null) return null;
            var files = Directory.GetFiles(dir);
            return textExtensions.Select(e => files.FirstOrDefault(f => string.Equals(Path.GetFileName(f), parts[parts.Length - 1] + e, StringComparison.OrdinalIgnoreCase)))
                .FirstOrDefault(f => f != null);
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object =>
            new ResourceRequest { asset = Load<T>(path), isDone = true, progress = 1 };

        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true, progress = 1 };
        public static void UnloadAsset(Object assetToUnload) { }
    }
}
