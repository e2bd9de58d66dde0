// Stand-in for UnityEngine.PlayerPrefs (UnityEngine.CoreModule): kept in persistentDataPath/PlayerPrefs.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, int> @int { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> @float { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> @string { get; set; } = new Dictionary<string, string>();
        }
        static Store s_store;
        static string s_file;
        static readonly object s_lock = new object();

        static Store Data
        {
            get
            {
                var file = Application.persistentDataPath + "/PlayerPrefs.json";
                if (s_store == null || file != s_file)
                {
                    s_file = file;
                    try { s_store = File.Exists(file) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(file)) : new Store(); }
                    catch (Exception e) { Debug.LogWarning("PlayerPrefs unreadable: " + e.Message); s_store = new Store(); }
                }
                return s_store;
            }
        }

        static void Remove(Store d, string key) { d.@int.Remove(key); d.@float.Remove(key); d.@string.Remove(key); }
        static void Set<T>(Func<Store, Dictionary<string, T>> pick, string key, T value)
        {
            // Every setter rewrites the whole file at once; Unity keeps changes in memory until
            // Save is called or the application quits.
            lock (s_lock) { var d = Data; Remove(d, key); pick(d)[key] = value; Save(); }
        }
        static T Get<T>(Func<Store, Dictionary<string, T>> pick, string key, T def)
        {
            lock (s_lock) return pick(Data).TryGetValue(key, out var v) ? v : def;
        }

        public static void SetInt(string key, int value) { Set(d => d.@int, key, value); }
        public static void SetFloat(string key, float value) { Set(d => d.@float, key, value); }
        public static void SetString(string key, string value) { Set(d => d.@string, key, value); }
        public static int GetInt(string key, int defaultValue = 0) { return Get(d => d.@int, key, defaultValue); }
        public static float GetFloat(string key, float defaultValue = 0f) { return Get(d => d.@float, key, defaultValue); }
        public static string GetString(string key, string defaultValue = "") { return Get(d => d.@string, key, defaultValue); }
        public static bool HasKey(string key) { lock (s_lock) { var d = Data; return d.@int.ContainsKey(key) || d.@float.ContainsKey(key) || d.@string.ContainsKey(key); } }
        public static void DeleteKey(string key) { lock (s_lock) { Remove(Data, key); Save(); } }
        public static void DeleteAll() { lock (s_lock) { var _ = Data; s_store = new Store(); Save(); } }
        public static void Save()
        {
            lock (s_lock)
            {
                var d = Data;
                Directory.CreateDirectory(Path.GetDirectoryName(s_file));
                File.WriteAllText(s_file, JsonSerializer.Serialize(d));
            }
        }
    }
}
