// Stand-in for the Unity engine (UnityEngine.Resources, ResourceRequest): not the engine; there are no packed assets, so
// Load gives a blank placeholder of the asked type, the same one for the same path and type: a GameObject asset is a
// blank prefab (its GetComponent adds the asked component, built blank); a component type gives that component on a
// blank prefab; TextAsset and Texture2D read a file that ships with the program (Resources/<path>.* beside it) when one is there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{

    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path, Type type)
        {
            if (path == null) return null;
            if (type == null || type == typeof(Object)) type = typeof(GameObject);
            bool onPrefab = type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type);
            string key = (onPrefab ? "prefab" : type.FullName) + "|" + path;
            Object o;
            if (!s_Cache.TryGetValue(key, out o) || !o)
                s_Cache[key] = o = Blank(path, onPrefab ? typeof(GameObject) : type);
            if (o == null) return null;
            if (typeof(Component).IsAssignableFrom(type))
            {
                // a component that holds UI parts was made on a UI object: the prefab's root is a RectTransform
                var g = (GameObject)o;
                if (!(g.transform is RectTransform) && StandIn.Blank.HoldsUi(type)) g.AddComponent<RectTransform>();
                return g.GetComponent(type);
            }
            return o;
        }

        // A blank asset named after the last part of the path; public so that AssetBundle and other stand-ins share it.
        internal static Object Blank(string path, Type type)
        {
            string name = Path.GetFileName(path.TrimEnd('/'));
            if (type == typeof(GameObject)) return GameObject.CreateAsset(name);
            if (type == typeof(TextAsset)) { var f = Find(path); return new TextAsset(f != null ? File.ReadAllBytes(f) : new byte[0]) { name = name }; }
            if (type == typeof(Texture2D) || type == typeof(Texture))
            {
                var t = new Texture2D(64, 64) { name = name };
                var f = Find(path); if (f != null) t.LoadImage(File.ReadAllBytes(f));
                return t;
            }
            if (type == typeof(Sprite))
            {
                var t = (Texture2D)Blank(path, typeof(Texture2D));
                var s = Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f)); s.name = name; return s;
            }
            if (type == typeof(AudioClip)) return AudioClip.Blank(name, 1f);
            if (type == typeof(Material)) return new Material(Shader.Find("Standard")) { name = name };
            if (type == typeof(Shader)) return Shader.Find(name);
            if (type == typeof(Font)) return new Font(name);
            if (typeof(ScriptableObject).IsAssignableFrom(type)) { var so = ScriptableObject.Create(type, true); so.name = name; return so; }
            if (type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null) return null;
            var o = (Object)Activator.CreateInstance(type); o.name = name; return o;
        }
        static string Find(string path)
        {
            var dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir)) return null;
            return Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault();
        }
        public static T GetBuiltinResource<T>(string path) where T : Object { return (T)GetBuiltinResource(typeof(T), path); }
        public static Object GetBuiltinResource(Type type, string path) { return Load("builtin/" + path, type); }
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Begin(); return op; }
        internal static void Reset() { s_Cache.Clear(); }
    }
}
