// Stand-in only: the lifecycle of components (Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable,
// OnDestroy), called by name through reflection as Unity does, plus destroying, message sending and Transform swaps.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.StandIn
{
    /// <summary>
    /// Drives component callbacks by method name. FindMethod resolves and caches a method per type,
    /// name and argument type, and Invoke calls it, logging exceptions rather than rethrowing them.
    /// Activate and Deactivate walk a hierarchy raising Awake, OnEnable and OnDisable. RunPhase
    /// calls Start once, then the per-frame methods on awoken, enabled components. The destroy
    /// methods call OnDisable and OnDestroy before unregistering from EngineLoop. The flags
    /// m_Awoken, m_EnableCalled and m_Started keep Awake, Start and the OnEnable/OnDisable pair
    /// from repeating.
    /// </summary>
    internal static class Life
    {
        internal enum Phase { Start, Update, LateUpdate, FixedUpdate }
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly System.Collections.Concurrent.ConcurrentDictionary<(Type, string, Type), MethodInfo> s_Methods = new System.Collections.Concurrent.ConcurrentDictionary<(Type, string, Type), MethodInfo>();

        // Finds an instance method by name on the type or its bases (private ones too), with no parameter or with one
        // parameter that takes the value (or any when value is null).
        internal static MethodInfo FindMethod(Type type, string name, object value)
        {
            var key = (type, name, value == null ? null : value.GetType());
            MethodInfo m;
            if (s_Methods.TryGetValue(key, out m)) return m;
            for (var t = type; t != null && t != typeof(Object) && m == null; t = t.BaseType)
            {
                foreach (var mi in t.GetMethods(Flags))
                {
                    if (mi.Name != name || mi.IsGenericMethodDefinition) continue;
                    var ps = mi.GetParameters();
                    if (value == null ? ps.Length == 0 : ps.Length == 1 && ps[0].ParameterType.IsInstanceOfType(value)) { m = mi; break; }
                }
                // With no argument and no parameterless match, a one-parameter method is taken and
                // later called with null. So even a Start or Update taking one parameter runs,
                // where Unity reports a script error and skips it.
                if (m == null && value == null)
                    foreach (var mi in t.GetMethods(Flags))
                        if (mi.Name == name && !mi.IsGenericMethodDefinition && mi.GetParameters().Length == 1) { m = mi; break; }
            }
            s_Methods[key] = m;
            return m;
        }

        internal static bool CallByName(Object target, string name, object arg = null)
        {
            var m = FindMethod(target.GetType(), name, arg);
            if (m == null) return false;
            Invoke(target, m, arg);
            return true;
        }
        internal static object Invoke(Object target, MethodInfo m, object arg)
        {
            try
            {
                int n = m.GetParameters().Length;
                var r = m.Invoke(target, n == 0 ? null : new[] { arg });
                // as in Unity, a message handler (Start, SendMessage, Invoke) that returns IEnumerator runs as a coroutine
                var e = r as System.Collections.IEnumerator; var mb = target as MonoBehaviour;
                if (e != null && mb != null && !mb.m_Destroyed && mb.m_GameObject != null && mb.m_GameObject.activeInHierarchy) mb.StartCoroutine(e);
                return r;
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }

        // ---- activation ----
        // Called when c is on an object that is (or has just become) active in the hierarchy.
        internal static void Awaken(Component c)
        {
            if (c.m_Destroyed) return;
            if (!c.m_Awoken)
            {
                c.m_Awoken = true;
                CallByName(c, "Awake");
                if (c.m_Destroyed || !c.m_GameObject.activeInHierarchy) return;
            }
            var b = c as Behaviour;
            if (b == null || b.m_Enabled) CallEnable(c);
        }
        internal static void CallEnable(Component c)
        {
            if (c.m_EnableCalled) return;
            c.m_EnableCalled = true;
            CallByName(c, "OnEnable");
        }
        internal static void CallDisable(Component c)
        {
            if (!c.m_EnableCalled) return;
            c.m_EnableCalled = false;
            CallByName(c, "OnDisable");
        }
        internal static void Activate(GameObject g)
        {
            foreach (var c in g.m_Components.ToArray())
            {
                if (!g.activeInHierarchy) return;
                Awaken(c);
            }
            foreach (var ch in g.m_Transform.m_Children.ToArray())
                if (ch.m_GameObject.m_ActiveSelf && g.activeInHierarchy) Activate(ch.m_GameObject);
        }
        internal static void Deactivate(GameObject g)
        {
            foreach (var c in g.m_Components.ToArray())
            {
                CallDisable(c);
                var mb = c as MonoBehaviour;
                if (mb != null) Coroutines.Stop(mb, x => true);
            }
            foreach (var ch in g.m_Transform.m_Children.ToArray())
                if (ch.m_GameObject.m_ActiveSelf) Deactivate(ch.m_GameObject);
        }

        // ---- frame phases ----
        internal static void RunPhase(Phase phase)
        {
            string name = phase.ToString();
            foreach (var c in EngineLoop.LiveComponents())
            {
                if (c.m_Destroyed || !c.m_Awoken || c.m_GameObject == null || !c.m_GameObject.activeInHierarchy) continue;
                var b = c as Behaviour;
                if (b != null && !b.m_Enabled) continue;
                if (phase == Phase.Start)
                {
                    if (c.m_Started) continue;
                    c.m_Started = true;
                    CallByName(c, "Start");
                    continue;
                }
                if (!c.m_Started) continue;
                var m = FindMethod(c.GetType(), name, null);
                if (m != null) Invoke(c, m, null);
            }
        }

        // ---- destroying ----
        internal static void DestroyNow(Object o)
        {
            if (ReferenceEquals(o, null) || o.m_Destroyed) return;
            var g = o as GameObject;
            if (g != null) { DestroyGameObject(g); return; }
            var c = o as Component;
            if (c != null)
            {
                if (c is Transform) { Debug.LogError("Destroying the Transform component is not permitted. Destroy the GameObject instead."); return; }
                EndComponent(c);
                if (c.m_GameObject != null) RemoveRef(c.m_GameObject.m_Components, c);
                return;
            }
            if (o is ScriptableObject) { CallByName(o, "OnDisable"); CallByName(o, "OnDestroy"); RemoveRef(ScriptableObject.s_Live, (ScriptableObject)o); }
            o.m_Destroyed = true;
        }
        static void EndComponent(Component c)
        {
            CallDisable(c);
            var mb = c as MonoBehaviour;
            if (mb != null) { Coroutines.Stop(mb, x => true); Invoker.Cancel(mb, null); }
            if (c.m_Awoken) CallByName(c, "OnDestroy");
            c.m_Destroyed = true;
            EngineLoop.Unregister(c);
        }
        static void DestroyGameObject(GameObject g)
        {
            var all = Subtree(g).ToList();
            foreach (var x in all) foreach (var c in x.m_Components.ToArray()) CallDisable(c);
            foreach (var x in all) foreach (var c in x.m_Components.ToArray()) if (!c.m_Destroyed) EndComponent(c);
            var t = g.m_Transform;
            if (t.m_Parent != null) RemoveRef(t.m_Parent.m_Children, t);
            foreach (var x in all) { x.m_Destroyed = true; EngineLoop.Unregister(x); }
        }

        internal static IEnumerable<GameObject> Subtree(GameObject g)
        {
            yield return g;
            foreach (var ch in g.m_Transform.m_Children.ToArray())
                foreach (var x in Subtree(ch.m_GameObject)) yield return x;
        }

        // ---- messages ----
        internal static bool SendTo(GameObject g, string methodName, object value)
        {
            bool any = false;
            foreach (var c in g.m_Components.ToArray())
            {
                if (c.m_Destroyed || !(c is MonoBehaviour)) continue;
                var m = FindMethod(c.GetType(), methodName, value);
                if (m == null) continue;
                any = true;
                Invoke(c, m, value);
            }
            return any;
        }

        // List removal by reference: Unity's equality makes all destroyed objects equal to each other (and to null).
        internal static int IndexOfRef<T>(List<T> l, T x) where T : class { for (int i = 0; i < l.Count; i++) if (ReferenceEquals(l[i], x)) return i; return -1; }
        internal static bool RemoveRef<T>(List<T> l, T x) where T : class { int i = IndexOfRef(l, x); if (i >= 0) l.RemoveAt(i); return i >= 0; }

        // ---- transforms ----
        // AddComponent<RectTransform> on an object with a plain Transform replaces it, keeping place and hierarchy.
        internal static Transform ReplaceTransform(GameObject g, Type type)
        {
            var old = g.m_Transform;
            var nt = (Transform)Activator.CreateInstance(type, true);
            nt.m_LocalPosition = old.m_LocalPosition; nt.m_LocalRotation = old.m_LocalRotation; nt.m_LocalScale = old.m_LocalScale;
            nt.m_Parent = old.m_Parent;
            if (old.m_Parent != null) { var l = old.m_Parent.m_Children; l[IndexOfRef(l, old)] = nt; }
            nt.m_Children = old.m_Children;
            foreach (var ch in nt.m_Children) ch.m_Parent = nt;
            old.m_Children = new List<Transform>(); old.m_Parent = null;
            g.AttachTransform(nt);
            old.m_Destroyed = true;
            EngineLoop.Unregister(old);
            if (!g.m_IsAsset) EngineLoop.Register(nt);
            nt.m_Awoken = old.m_Awoken; nt.m_EnableCalled = old.m_EnableCalled; nt.m_Started = old.m_Started;
            return nt;
        }
        internal static int RootIndex(Transform t)
        {
            int i = 0;
            foreach (var g in EngineLoop.LiveGameObjects())
            {
                if (g.m_Transform.m_Parent != null || g.m_Scene != t.m_GameObject.m_Scene) continue;
                if (g.m_Transform == t) return i;
                i++;
            }
            return 0;
        }
        // Stand-in hook: raised when a transform's parent or sibling order changes (layouts may listen).
        internal static event Action<Transform> TransformParentChanged;
        internal static void ParentChanged(Transform t) { var h = TransformParentChanged; if (h != null) h(t); }
    }
}
