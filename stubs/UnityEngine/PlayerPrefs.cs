// Stands in for UnityEngine.PlayerPrefs: ints and strings kept in playerprefs.json in Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static readonly object gate = new object();
        static Dictionary<string, object> prefs;

        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        static Dictionary<string, object> Prefs
        {
            get
            {
                if (prefs == null)
                    prefs = File.Exists(FilePath)
                        ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)).ToDictionary(p => p.Key, p => p.Value is long l ? (int)l : p.Value)
                        : new Dictionary<string, object>();
                return prefs;
            }
        }

        public static bool HasKey(string key) { lock (gate) return Prefs.ContainsKey(key); }
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) { lock (gate) return Prefs.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }
        public static string GetString(string key) { lock (gate) return Prefs.TryGetValue(key, out var v) && v is string s ? s : ""; }
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);
        public static void DeleteAll() { lock (gate) Prefs.Clear(); Save(); }
        public static void Save() { lock (gate) File.WriteAllText(FilePath, JsonConvert.SerializeObject(Prefs)); }

        static void Set(string key, object value)
        {
            lock (gate) Prefs[key] = value;
            // Each change is written to the file at once. Unity holds changes in memory until Save
            // is called or the application quits.
            Save();
        }
    }
}
