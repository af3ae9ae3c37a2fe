// Stand-in for UnityEngine.PlayerPrefs: int, float and string values by key, kept in
// PlayerPrefs.json under Application.persistentDataPath. The file is read on first use and
// written by Save; EngineHost.Reset drops unsaved values, so the next use reads the file again
// (from the data folder in force then).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Data loads the store once and caches it until the reset hook clears it; each setter first
    /// removes the key from all three maps, so a key holds one type at a time.
    /// </summary>
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> Int { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> Float { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> String { get; set; } = new Dictionary<string, string>();
        }

        static Store s_Store;

        static PlayerPrefs() => EngineHost.ResetHooks.Add(() => s_Store = null);

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Store Data
        {
            get
            {
                if (s_Store != null) return s_Store;
                try { s_Store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : null; }
                catch (JsonException) { s_Store = null; }
                return s_Store ??= new Store();
            }
        }

        static void Set<T>(Dictionary<string, T> map, string key, T value)
        {
            DeleteKey(key);
            map[key] = value;
        }

        public static void SetInt(string key, int value) => Set(Data.Int, key, value);
        public static void SetFloat(string key, float value) => Set(Data.Float, key, value);
        public static void SetString(string key, string value) => Set(Data.String, key, value ?? "");
        public static int GetInt(string key, int defaultValue = 0) => Data.Int.TryGetValue(key, out int v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Data.Float.TryGetValue(key, out float v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Data.String.TryGetValue(key, out string v) ? v : defaultValue;
        public static bool HasKey(string key) => Data.Int.ContainsKey(key) || Data.Float.ContainsKey(key) || Data.String.ContainsKey(key);
        public static void DeleteKey(string key) { Data.Int.Remove(key); Data.Float.Remove(key); Data.String.Remove(key); }
        public static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(Data));
    }
}
