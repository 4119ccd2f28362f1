// Stand-in for the Unity engine (UnityEngine.SceneManagement.SceneManager, Scene, LoadSceneMode): not the engine; scenes
// are not written, so loading one ends the objects of the last scene (not DontDestroyOnLoad ones) and builds it blank:
// one root object named after the scene carrying the component registered for that name (RegisterScene, stand-in only).
// LoadScene takes effect at the start of the next frame, as in Unity; LoadSceneAsync progresses over frames, stops at
// 0.9 until allowSceneActivation.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// A Scene is only a handle into s_Scenes, so its name, isLoaded and IsValid go blank once the
    /// scene is unloaded and removed. LoadScene queues LoadNow in s_Pending for ProcessPending to
    /// run. LoadSceneAsync instead ticks a LoadOperation that calls LoadNow. In Single mode,
    /// LoadNow unloads every loaded scene except the DontDestroyOnLoad one. It then creates the new
    /// scene, builds its root while that scene is briefly active, and raises the events.
    /// </summary>
    public enum LoadSceneMode { Single = 0, Additive = 1 }
    public enum UnloadSceneOptions { None = 0, UnloadAllEmbeddedSceneObjects = 1 }

    public struct Scene : IEquatable<Scene>
    {
        internal int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }
        internal SceneManager.Info Info { get { SceneManager.Info i; return SceneManager.s_Scenes.TryGetValue(m_Handle, out i) ? i : null; } }
        public string name { get { var i = Info; return i != null ? i.Name : null; } set { var i = Info; if (i != null) i.Name = value; } }
        /// <summary>
        /// The folder is fixed here, whereas in Unity the path is the scene asset's own project
        /// path.
        /// </summary>
        public string path { get { var i = Info; return i != null ? "Assets/Scenes/" + i.Name + ".unity" : null; } }
        public bool isLoaded { get { var i = Info; return i != null && i.Loaded; } }
        public bool IsValid() { return Info != null; }
        public GameObject[] GetRootGameObjects()
        {
            int h = m_Handle;
            return EngineLoop.LiveGameObjects().Where(g => g.m_Transform.m_Parent == null && g.m_Scene.m_Handle == h).ToArray();
        }
        public static bool operator ==(Scene a, Scene b) { return a.m_Handle == b.m_Handle; }
        public static bool operator !=(Scene a, Scene b) { return a.m_Handle != b.m_Handle; }
        public bool Equals(Scene o) { return m_Handle == o.m_Handle; }
        public override bool Equals(object o) { return o is Scene && Equals((Scene)o); }
        public override int GetHashCode() { return m_Handle; }
    }

    public static class SceneManager
    {
        internal class Info { public string Name; public bool Loaded; }
        internal static readonly Dictionary<int, Info> s_Scenes = new Dictionary<int, Info>();
        static readonly List<KeyValuePair<string, Type>> s_Registered = new List<KeyValuePair<string, Type>>();
        static int s_NextHandle = 1;
        static Scene s_Active;
        static Scene s_DontDestroy;
        static readonly List<Action> s_Pending = new List<Action>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        // ---- stand-in only ----
        // Registers a scene name (build index = order of registration) and the component its root object carries.
        public static void RegisterScene(string name, Type brain)
        {
            int i = s_Registered.FindIndex(p => p.Key == name);
            var e = new KeyValuePair<string, Type>(name, brain);
            if (i >= 0) s_Registered[i] = e; else s_Registered.Add(e);
        }
        internal static int BuildIndex(string name) { return s_Registered.FindIndex(p => p.Key == name); }
        internal static Scene DontDestroyScene
        {
            get
            {
                if (s_DontDestroy.m_Handle == 0) s_DontDestroy = NewScene("DontDestroyOnLoad");
                return s_DontDestroy;
            }
        }
        static Scene NewScene(string name)
        {
            var s = new Scene(s_NextHandle++);
            s_Scenes[s.m_Handle] = new Info { Name = name, Loaded = true };
            return s;
        }
        internal static void Reset()
        {
            s_Scenes.Clear(); s_Pending.Clear();
            s_Active = default(Scene); s_DontDestroy = default(Scene);
        }
        internal static void ProcessPending()
        {
            var p = s_Pending.ToArray(); s_Pending.Clear();
            foreach (var a in p)
                try { a(); } catch (Exception e) { Debug.LogException(e); }
        }
        public static Scene GetActiveScene()
        {
            if (s_Active.m_Handle == 0) s_Active = NewScene("");   // objects made before any load live in an untitled scene
            return s_Active;
        }
        public static Scene GetSceneByName(string name)
        {
            foreach (var p in s_Scenes) if (p.Value.Name == name && p.Value.Loaded) return new Scene(p.Key);
            return default(Scene);
        }
        static string NameOf(int buildIndex) { return buildIndex >= 0 && buildIndex < s_Registered.Count ? s_Registered[buildIndex].Key : null; }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (!Check(sceneName)) return;
            s_Pending.Add(() => LoadNow(sceneName, mode));
        }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!Check(sceneName)) return null;
            var op = new LoadOperation(sceneName, mode);
            op.Begin();
            return op;
        }
        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go == null) throw new ArgumentException("Object to move is null");
            if (!scene.IsValid() || !scene.isLoaded) throw new ArgumentException("Target scene is not valid or not loaded");
            if (go.m_Transform.m_Parent != null) throw new ArgumentException("Gameobject is not a root in a scene");
            go.SetSceneRecursive(scene);
        }

        static bool Check(string sceneName)
        {
            // With no scene registered, any name loads, whereas Unity refuses a scene missing from
            // the build settings.
            if (sceneName != null && (BuildIndex(sceneName) >= 0 || s_Registered.Count == 0)) return true;
            Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return false;
        }

        static void Unload(Scene s)
        {
            foreach (var g in s.GetRootGameObjects()) Life.DestroyNow(g);
            s.Info.Loaded = false;
            s_Scenes.Remove(s.m_Handle);
            if (sceneUnloaded != null) sceneUnloaded(s);
        }

        internal static void LoadNow(string sceneName, LoadSceneMode mode)
        {
            var old = s_Active;
            if (mode == LoadSceneMode.Single)
            {
                foreach (var p in s_Scenes.ToArray())
                    if (p.Key != s_DontDestroy.m_Handle && p.Value.Loaded) Unload(new Scene(p.Key));
            }
            var s = NewScene(sceneName);
            if (mode == LoadSceneMode.Single) s_Active = s;
            else if (s_Active.m_Handle == 0 || !s_Active.isLoaded) s_Active = s;
            Time.levelLoadTime = Time.time;
            // build the scene blank in it, even when it is not the active one
            var keep = s_Active; s_Active = s;
            int i = BuildIndex(sceneName);
            Blank.BuildRoot(sceneName, i >= 0 ? s_Registered[i].Value : null);
            s_Active = keep;
            if (sceneLoaded != null) sceneLoaded(s, mode);
            if (old != s_Active && activeSceneChanged != null) activeSceneChanged(old, s_Active);
        }

        class LoadOperation : AsyncOperation
        {
            readonly string m_Name; readonly LoadSceneMode m_Mode;
            public LoadOperation(string name, LoadSceneMode mode) { m_Name = name; m_Mode = mode; }
            internal override bool Tick()
            {
                // Progress goes 0.3, 0.6, 0.9 over three ticks whatever the scene, and activation
                // can come on the fourth tick; Unity's progress follows the real loading.
                if (m_Progress < 0.9f) { m_Progress = Math.Min(0.9f, m_Progress + 0.3f); return false; }
                if (!allowSceneActivation) return false;
                LoadNow(m_Name, m_Mode);
                Finish();
                return true;
            }
        }
    }
}
