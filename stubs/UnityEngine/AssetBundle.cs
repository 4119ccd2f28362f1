// Stand-in for the Unity engine (UnityEngine.AssetBundle and its requests): not the engine; a bundle is a named set of
// blank assets (as Resources gives them, one per name and type). LoadFromFile needs the file to exist, as Unity does.
// Stand-in convention: a bundle file that is text lists its assets, one "name" or "name:TypeName" a line (the type
// defaults to GameObject; a prefab's components as "name:TypeA,TypeB"; '#' starts a comment); those are what LoadAllAssets and GetAllAssetNames give. LoadAsset gives
// any asked name. A line "name.unity:Component" is a scene of a streamed-scene bundle: once the bundle is loaded, the scene
// so named can be loaded, built blank with its root carrying that component.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{

    public sealed class AssetBundle : Object
    {
        static readonly List<AssetBundle> s_Loaded = new List<AssetBundle>();
        readonly Dictionary<string, Object> m_Assets = new Dictionary<string, Object>();
        byte[] m_Data;
        readonly List<string> m_Scenes = new List<string>();

        internal static AssetBundle FromBytes(string name, byte[] data)
        {
            var b = new AssetBundle { name = name ?? "", m_Data = data };
            s_Loaded.Add(b);
            foreach (var e in Manifest(data))
            {
                if (e.Key.EndsWith(".unity"))
                {
                    b.m_Scenes.Add(e.Key.Substring(0, e.Key.Length - ".unity".Length));
                    SceneManagement.SceneManager.RegisterScene(b.m_Scenes[b.m_Scenes.Count - 1], StandIn.Blank.FindType(e.Value));
                    continue;
                }
                foreach (var type in (e.Value ?? "").Split(','))
                {
                    var t = e.Value == null ? typeof(GameObject) : StandIn.Blank.FindType(type.Trim());
                    if (t != null && typeof(Object).IsAssignableFrom(t)) b.LoadAsset(e.Key, t);
                    else Debug.LogWarning("AssetBundle " + name + ": unknown type " + type);
                }
            }
            return b;
        }
        static IEnumerable<KeyValuePair<string, string>> Manifest(byte[] data)
        {
            if (data == null || data.Length == 0 || data.Length > 1 << 20 || Array.IndexOf(data, (byte)0) >= 0) yield break;
            string text;
            try { text = new System.Text.UTF8Encoding(false, true).GetString(data); } catch (Exception) { yield break; }
            foreach (var raw in text.Split('\n'))
            {
                var line = raw.Trim();
                int hash = line.IndexOf('#'); if (hash >= 0) line = line.Substring(0, hash).Trim();
                if (line.Length == 0) continue;
                int colon = line.LastIndexOf(':');
                yield return colon > 0 ? new KeyValuePair<string, string>(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim()) : new KeyValuePair<string, string>(line, null);
            }
        }
        public static AssetBundle LoadFromFile(string path) { return LoadFromFile(path, 0, 0); }
        public static AssetBundle LoadFromFile(string path, uint crc, ulong offset)
        {
            if (!File.Exists(path)) { Debug.LogError("Unable to open archive file: " + path); return null; }
            return FromBytes(Path.GetFileName(path), File.ReadAllBytes(path));
        }
        public Object LoadAsset(string name, Type type)
        {
            if (type == null || type == typeof(Object)) type = typeof(GameObject);
            bool onPrefab = type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type);
            string key = (onPrefab ? "prefab" : type.FullName) + "|" + name;
            Object o;
            if (!m_Assets.TryGetValue(key, out o) || !o) m_Assets[key] = o = Resources.Blank(name ?? "", onPrefab ? typeof(GameObject) : type);
            if (o != null && typeof(Component).IsAssignableFrom(type)) return ((GameObject)o).GetComponent(type);
            return o;
        }
        public Object[] LoadAllAssets() { return m_Assets.Values.Where(a => a).ToArray(); }
        public void Unload(bool unloadAllLoadedObjects)
        {
            StandIn.Life.RemoveRef(s_Loaded, this);
            if (unloadAllLoadedObjects) foreach (var a in m_Assets.Values) if (a) DestroyImmediate(a);
            m_Assets.Clear();
            m_Destroyed = true;
        }
    }
}
