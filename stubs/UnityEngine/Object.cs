// Stand-in for the Unity engine (UnityEngine.Object): not the engine; names, instance ids, "destroyed equals null",
// Instantiate (deep copy of a GameObject tree), Destroy at the end of the frame and object finding for the program's code.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    [Flags] public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        static int s_nextId;
        internal int m_InstanceID = --s_nextId;
        internal bool m_Destroyed;
        internal bool m_DestroyQueued;
        string m_Name = "";

        public virtual string name { get { return m_Name; } set { m_Name = value ?? ""; } }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() { return m_InstanceID; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_Destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public override bool Equals(object other)
        {
            var o = other as Object;
            if (other != null && o == null) return false;
            return this == o;
        }
        public override int GetHashCode() { return m_InstanceID; }
        public override string ToString() { return IsNull(this) ? "null" : name + " (" + GetType().FullName + ")"; }

        // ---- Instantiate ----
        public static Object Instantiate(Object original) { return Cloner.Instantiate(original, null, false, null, null); }
        public static Object Instantiate(Object original, Transform parent) { return Cloner.Instantiate(original, parent, false, null, null); }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Cloner.Instantiate(original, parent, instantiateInWorldSpace, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Instantiate(original, null, true, position, rotation); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }

        // Copy of a non-GameObject object (assets, ScriptableObjects). GameObjects and components are copied by Cloner.
        internal virtual Object CloneObject()
        {
            var c = (Object)MemberwiseClone();
            c.m_InstanceID = --s_nextId;
            c.m_Destroyed = false; c.m_DestroyQueued = false;
            return c;
        }

        // ---- Destroy ----
        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            EngineLoop.QueueDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
        /// <summary>
        /// allowDestroyingAssets is ignored here and any object is destroyed, while Unity refuses
        /// to destroy an asset unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { if (!IsNull(obj)) Life.DestroyNow(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
            if (go == null) return;
            // Given a child GameObject or a component on one, this stub moves that object's whole
            // root hierarchy, while Unity accepts only root GameObjects and only warns for a
            // child.
            var root = go.transform.root.gameObject;
            root.SetSceneRecursive(SceneManagement.SceneManager.DontDestroyScene);
        }

        // ---- Finding ----
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
        public static Object FindObjectOfType(Type type) { return FindAll(type).FirstOrDefault(); }
        public static Object[] FindObjectsOfType(Type type) { return FindAll(type).ToArray(); }

        static IEnumerable<Object> FindAll(Type type, bool includeInactive = false)
        {
            if (typeof(GameObject).IsAssignableFrom(type) || type == typeof(Object))
                foreach (var g in EngineLoop.LiveGameObjects())
                    if (includeInactive || g.activeInHierarchy) yield return g;
            if (type.IsInterface || typeof(Component).IsAssignableFrom(type) || type == typeof(Object))
                foreach (var c in EngineLoop.LiveComponents())
                    if (type.IsInstanceOfType(c) && (includeInactive || c.gameObject.activeInHierarchy)) yield return c;
            if (typeof(ScriptableObject).IsAssignableFrom(type))
                foreach (var s in ScriptableObject.s_Live)
                    if (type.IsInstanceOfType(s) && !IsNull(s)) yield return s;
        }
    }
}
