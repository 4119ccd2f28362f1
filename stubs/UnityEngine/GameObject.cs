// Stand-in for the Unity engine (UnityEngine.GameObject): not the engine; holds components, active state, tag, layer and scene,
// and runs the lifecycle on them (see StandIn/Life.cs) for the program's code.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal Scene m_Scene;
        string m_Tag = "Untagged";

        // Stand-in only: a blank object (scene root, filled field, prefab asset or a copy of one) gets an asked-for
        // component added by GetComponent, and its added components get their serialized fields filled.
        internal bool m_Blank;
        internal int m_BlankDepth;
        // Stand-in only: a prefab asset (Resources, AssetBundle): in no scene, gets no lifecycle calls.
        internal bool m_IsAsset;
        // Stand-in only: the blank prefab asset this object is a copy of; a component that a copy is asked for, the prefab
        // held, so later copies carry it too.
        internal GameObject m_Prefab;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_Scene = SceneManager.GetActiveScene();
            EngineLoop.Register(this);
            m_Transform = new Transform();
            AttachTransform(m_Transform);
            EngineLoop.Register(m_Transform);
            if (components != null) foreach (var t in components) AddComponent(t);
        }
        internal static GameObject CreateAsset(string name)
        {
            var g = new GameObject(name);
            g.MakeAsset();
            return g;
        }
        internal void MakeAsset()
        {
            m_IsAsset = true; m_Blank = true; m_Scene = default(Scene);
            EngineLoop.Unregister(this);
        }

        internal void AttachTransform(Transform t)
        {
            t.m_GameObject = this;
            if (m_Components.Count > 0 && m_Components[0] is Transform) m_Components[0] = t; else m_Components.Insert(0, t);
            m_Transform = t;
        }

        public Transform transform { get { return m_Transform; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any string is accepted as a tag, and null becomes Untagged; Unity rejects a tag that is
        /// not defined in the Tag Manager with an error, and CompareTag does the same, while here
        /// it only compares strings.
        /// </summary>
        public string tag { get { return m_Tag; } set { m_Tag = value ?? "Untagged"; } }
        /// <summary>
        /// Any int is stored here, unlike Unity, which logs an error for a layer outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public bool CompareTag(string t) { return m_Tag == t; }

        public bool activeSelf { get { return m_ActiveSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                if (m_IsAsset || m_Destroyed) return false;
                for (var t = m_Transform; t != null; t = t.m_Parent)
                    if (!t.m_GameObject.m_ActiveSelf) return false;
                return true;
            }
        }
        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            bool now = activeInHierarchy;
            if (was != now) { if (now) Life.Activate(this); else Life.Deactivate(this); }
        }
        public void SetActiveRecursively(bool value) { foreach (Transform t in transform) t.gameObject.SetActiveRecursively(value); SetActive(value); }

        internal void SetSceneRecursive(Scene s)
        {
            m_Scene = s;
            foreach (var c in m_Transform.m_Children) c.m_GameObject.SetSceneRecursive(s);
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        [ThreadStatic] static HashSet<Type> s_AddingSet;
        static HashSet<Type> s_Adding { get { return s_AddingSet ?? (s_AddingSet = new HashSet<Type>()); } }
        public Component AddComponent(Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type " + type);
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(m_Transform)) return m_Transform;
                return Life.ReplaceTransform(this, type);
            }
            if (!s_Adding.Add(type)) return null;   // required components that require each other
            try
            {
                foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                    foreach (var rt in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                        if (rt != null && Find(rt) == null && !rt.IsAbstract) AddComponent(rt);
            }
            finally { s_Adding.Remove(type); }
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            if (!m_IsAsset) EngineLoop.Register(c);
            c.StandInAttached();
            if (m_Blank) Blank.Fill(c, m_BlankDepth);
            if (activeInHierarchy) Life.Awaken(c);
            return c;
        }

        internal Component Blankly(Component found, Type type)
        {
            if (found == null && m_Blank && !m_Destroyed && type != null && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface)
            {
                if (m_Prefab != null && !m_Prefab.m_Destroyed && m_Prefab.Find(type) == null) m_Prefab.AddComponent(type);
                return AddComponent(type);
            }
            return found;
        }
        Component Find(Type type)
        {
            foreach (var c in m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type) { return Blankly(Find(type), type); }
        public bool TryGetComponent<T>(out T component) { component = (T)(object)Find(typeof(T)); return component != null; }
        public T[] GetComponents<T>() { return GetComponents(typeof(T)).Cast<T>().ToArray(); }
        public Component[] GetComponents(Type type)
        {
            var r = m_Components.Where(c => !c.m_Destroyed && type.IsInstanceOfType(c)).ToArray();
            if (r.Length == 0) { var b = Blankly(null, type); if (b != null) r = new[] { b }; }
            return r;
        }

        public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T), false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            var found = InChildren(type, includeInactive).FirstOrDefault();
            return Blankly(found, type);
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren(typeof(T), false).Cast<T>().ToArray(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return InChildren(type, includeInactive).ToArray(); }

        IEnumerable<Component> InChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy && !m_IsAsset) yield break;
            foreach (var c in m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
            foreach (var ch in m_Transform.m_Children.ToArray())
            {
                if (!includeInactive && !ch.m_GameObject.m_ActiveSelf) continue;
                foreach (var c in ch.m_GameObject.InChildren(type, includeInactive)) yield return c;
            }
        }

        public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T), false); }
        public Component GetComponentInParent(Type type, bool includeInactive) { return Blankly(InParent(type, includeInactive).FirstOrDefault(), type); }
        public T[] GetComponentsInParent<T>() { return InParent(typeof(T), false).Cast<T>().ToArray(); }
        public T[] GetComponentsInParent<T>(bool includeInactive) { return InParent(typeof(T), includeInactive).Cast<T>().ToArray(); }
        IEnumerable<Component> InParent(Type type, bool includeInactive)
        {
            for (var t = m_Transform; t != null; t = t.m_Parent)
            {
                var g = t.m_GameObject;
                if (!includeInactive && !g.activeInHierarchy && !m_IsAsset) continue;
                foreach (var c in g.m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Life.SendTo(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // ---- finding ----
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool rooted = name[0] == '/';
            string path = name.TrimStart('/');
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            foreach (var g in EngineLoop.LiveGameObjects())
            {
                if (!g.activeInHierarchy || (rooted && g.m_Transform.m_Parent != null)) continue;
                if (slash < 0) { if (g.name == path) return g; continue; }
                if (g.name != first) continue;
                var t = g.m_Transform.Find(path.Substring(slash + 1));
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }
        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
        public static GameObject FindGameObjectWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault() ?? SceneValues.Tagged(tag); }
        /// <summary>
        /// A tag that is not defined gives an empty array here, unlike Unity, which throws a
        /// UnityException for it.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return EngineLoop.LiveGameObjects().Where(g => g.activeInHierarchy && g.CompareTag(tag)).ToArray();
        }
    }
}
