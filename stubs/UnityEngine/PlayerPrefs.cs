// Stand-in for the Unity engine (UnityEngine.PlayerPrefs): not the engine; keys and values kept in a JSON file under
// Application.persistentDataPath (read on first use, written on each Set, Delete and Save), for the program's code.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class PlayerPrefsException : Exception { public PlayerPrefsException(string error) : base(error) { } }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_Values;
        /// <summary>
        /// Every call here takes this lock, so calls from any thread work, while Unity accepts
        /// PlayerPrefs calls only on the main thread.
        /// </summary>
        static readonly object s_Lock = new object();
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, object> Values
        {
            get
            {
                if (s_Values != null) return s_Values;
                s_Values = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                {
                    foreach (var p in JObject.Parse(File.ReadAllText(FilePath)).Properties())
                    {
                        var v = p.Value;
                        s_Values[p.Name] = v.Type == JTokenType.Integer ? (object)v.Value<int>() : v.Type == JTokenType.Float ? (object)v.Value<float>() : v.Value<string>();
                    }
                }
                return s_Values;
            }
        }
        static void Set(string key, object value) { lock (s_Lock) { Values[key] = value; Write(); } }
        static void Write() { File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented)); }
        static object Get(string key) { lock (s_Lock) { object v; return Values.TryGetValue(key, out v) ? v : null; } }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { var v = Get(key); return v is int ? (int)v : defaultValue; }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { var v = Get(key); return v is float ? (float)v : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { var v = Get(key); return v is string ? (string)v : defaultValue; }
        public static bool HasKey(string key) { return Get(key) != null; }
        public static void DeleteKey(string key) { lock (s_Lock) { if (Values.Remove(key)) Write(); } }
        public static void Save() { lock (s_Lock) Write(); }
        // Stand-in only: forgets the cache so the file is read again on next use.
        internal static void Reset() { lock (s_Lock) s_Values = null; }
    }
}
