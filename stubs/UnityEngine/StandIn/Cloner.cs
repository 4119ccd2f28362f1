// Stand-in only: Object.Instantiate. A GameObject (or a component's object) is copied with its children and components;
// component fields are copied (every field for UnityEngine.* types, serialized fields for the others), references into
// the copied tree are pointed at the copy, lists/arrays/[Serializable] classes are copied deep, delegates are not copied.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine.StandIn
{
    /// <summary>
    /// Copies an object for Instantiate. CopyTree rebuilds a GameObject tree and records every
    /// original-to-copy pair in a map keyed by reference. CopyFields then fills each new component
    /// so that references into the tree resolve to their copies. Only after all fields are set are
    /// the copies attached, placed under the parent or in the active scene, and activated. Objects
    /// that are neither a GameObject nor a component go through CloneObject instead.
    /// </summary>
    internal static class Cloner
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        class RefEq : IEqualityComparer<object>
        {
            public new bool Equals(object a, object b) { return ReferenceEquals(a, b); }
            public int GetHashCode(object o) { return RuntimeHelpers.GetHashCode(o); }
        }

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? pos, Quaternion? rot)
        {
            if (ReferenceEquals(original, null) || !original) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original is Component ? ((Component)original).m_GameObject : null);
            if (srcGo == null)
            {
                var c = original.CloneObject();
                c.name = original.name + "(Clone)";
                return c;
            }
            var map = new Dictionary<object, object>(new RefEq());
            var pairs = new List<KeyValuePair<Component, Component>>();
            var root = CopyTree(srcGo, map, pairs);
            foreach (var p in pairs) CopyFields(p.Key, p.Value, map);
            foreach (var p in pairs) if (!(p.Value is Transform)) p.Value.StandInAttached();
            root.name = srcGo.name + "(Clone)";
            if (srcGo.m_IsAsset && srcGo.m_Blank) root.m_Prefab = srcGo;

            var rt = root.m_Transform;
            if (parent != null)
            {
                rt.m_Parent = parent; parent.m_Children.Add(rt);
                root.SetSceneRecursive(parent.m_GameObject.m_Scene);
                if (worldSpace && !pos.HasValue) { rt.position = srcGo.m_Transform.position; rt.rotation = srcGo.m_Transform.rotation; }
            }
            else
            {
                root.SetSceneRecursive(SceneManagement.SceneManager.GetActiveScene());
                if (!pos.HasValue) { rt.m_LocalPosition = srcGo.m_Transform.position; rt.m_LocalRotation = srcGo.m_Transform.rotation; }
            }
            if (pos.HasValue) { rt.position = pos.Value; rt.rotation = rot ?? Quaternion.identity; }
            Life.ParentChanged(rt);
            if (root.activeInHierarchy) Life.Activate(root);
            return (Object)map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var g = new GameObject(src.name);
            map[src] = g;
            g.tag = src.tag; g.layer = src.layer; g.m_ActiveSelf = src.m_ActiveSelf;
            g.m_Blank = src.m_Blank; g.m_BlankDepth = src.m_BlankDepth;
            foreach (var c in src.m_Components)
            {
                if (c.m_Destroyed) continue;
                Component n;
                if (c is Transform)
                {
                    if (c is RectTransform) Life.ReplaceTransform(g, typeof(RectTransform));
                    n = g.m_Transform;
                }
                else
                {
                    n = (Component)Activator.CreateInstance(c.GetType(), true);
                    n.m_GameObject = g;
                    g.m_Components.Add(n);
                    EngineLoop.Register(n);
                }
                if (n is Behaviour) ((Behaviour)n).m_Enabled = ((Behaviour)c).m_Enabled;
                map[c] = n;
                pairs.Add(new KeyValuePair<Component, Component>(c, n));
            }
            var st = src.m_Transform; var nt = g.m_Transform;
            nt.m_LocalPosition = st.m_LocalPosition; nt.m_LocalRotation = st.m_LocalRotation; nt.m_LocalScale = st.m_LocalScale;
            if (st is RectTransform)
            {
                var a = (RectTransform)st; var b = (RectTransform)nt;
                b.m_AnchorMin = a.m_AnchorMin; b.m_AnchorMax = a.m_AnchorMax; b.m_Pivot = a.m_Pivot; b.m_SizeDelta = a.m_SizeDelta;
            }
            foreach (var ch in st.m_Children)
            {
                if (ch.m_GameObject.m_Destroyed) continue;
                var cg = CopyTree(ch.m_GameObject, map, pairs);
                cg.m_Transform.m_Parent = nt; nt.m_Children.Add(cg.m_Transform);
            }
            return g;
        }

        // Deep copy of the serialized fields of one object into another (ScriptableObject copies).
        internal static void CopyInto(object src, object dst) { CopyFields(src, dst, new Dictionary<object, object>(new RefEq())); }

        static bool CopiesAll(Type t) { return t.Namespace != null && t.Namespace.StartsWith("UnityEngine", StringComparison.Ordinal) && t.Assembly == typeof(Object).Assembly; }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (var t = src.GetType(); t != null && !Blank.IsCoreBase(t); t = t.BaseType)
            {
                bool all = CopiesAll(t);
                foreach (var f in t.GetFields(Flags))
                {
                    if (f.IsLiteral || f.IsNotSerialized) continue;
                    if (!all && !Blank.IsSerialized(f)) continue;
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
                }
            }
        }

        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            // A null field of a [Serializable] class stays null here, whereas Unity's serializer
            // gives the clone a new instance of it.
            if (v == null || v is string || v is Delegate) return v is Delegate ? null : v;
            object m;
            if (v is Object) return map.TryGetValue(v, out m) ? m : v;
            var t = v.GetType();
            if (t.IsValueType || t.IsPrimitive || depth > 8) return v;
            if (map.TryGetValue(v, out m)) return m;
            if (t.IsArray)
            {
                var a = (Array)v;
                var n = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = n;
                for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var n = (IList)Activator.CreateInstance(t);
                map[v] = n;
                foreach (var e in (IList)v) if (!(e is Delegate)) n.Add(CopyValue(e, map, depth + 1));
                return n;
            }
            // A dictionary that reaches here is copied entry by entry, although Unity's serializer
            // does not serialize dictionaries.
            if (v is IDictionary && t.GetConstructor(Type.EmptyTypes) != null)
            {
                var n = (IDictionary)Activator.CreateInstance(t);
                map[v] = n;
                foreach (DictionaryEntry e in (IDictionary)v) n[CopyValue(e.Key, map, depth + 1)] = CopyValue(e.Value, map, depth + 1);
                return n;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false) && !(v is IDictionary) && !(v is Type))
            {
                bool hasCtor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
                // The copy takes the value's runtime type; Unity's serializer, without
                // SerializeReference, would use the field's declared type and drop a subclass.
                var n = hasCtor ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
                map[v] = n;
                for (var bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
                {
                    bool all = CopiesAll(bt);
                    foreach (var f in bt.GetFields(Flags))
                    {
                        if (f.IsLiteral || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                        if (all || Blank.IsSerialized(f)) f.SetValue(n, CopyValue(f.GetValue(v), map, depth + 1));
                    }
                }
                return n;
            }
            return v;
        }
    }
}
