// Stand-in only: builds objects "blank" as a scene or prefab would hold them. A component added to a blank object gets
// its null serialized fields (public or [SerializeField]; not static, readonly or [NonSerialized]) filled before Awake:
// Component or GameObject fields with a blank child object named after the field (depth-limited), art (textures,
// sprites, sounds, materials, animation clips) and data assets (ScriptableObject) with a blank placeholder (in a data
// asset, a prefab field with a blank prefab), arrays of art or parts and lists of [Serializable] data with one (an empty
// list of data from an initializer too), the empty slots of an array of parts that an initializer sized with blank parts,
// the entries of data that an initializer made or sized with their blank parts (an empty slot with a blank entry),
// other arrays and lists with empty ones, strings with "", [Serializable] classes with new instances (filled the same
// way). An object or list field that the class's own code sets stays as it is: it holds what the code makes at run time,
// which no scene held (a component's field; a data class's own setters do not count). A value that the scene held for the
// field (SceneValues) is set in place of the blank one.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.StandIn
{
    public static class Blank
    {
        public static int MaxDepth = 5;
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

        internal static bool IsCoreBase(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(Transform) || t == typeof(RectTransform) || t == typeof(ScriptableObject) || t == typeof(object);
        }
        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
            return SerializableType(f.FieldType, 0);
        }
        // Whether Unity would serialize a field of this type (so a scene or prefab would hold its value).
        internal static bool SerializableType(Type t, int depth)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (depth > 1) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && SerializableType(t.GetElementType(), depth + 1);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerializableType(t.GetGenericArguments()[0], depth + 1);
            if (t.IsInterface || t.IsAbstract || t.IsGenericType || typeof(Delegate).IsAssignableFrom(t) || t.IsPointer) return false;
            string ns = t.Namespace ?? "";
            if (ns.StartsWith("System", StringComparison.Ordinal)) return false;
            if (ns.StartsWith("UnityEngine", StringComparison.Ordinal) && t.IsValueType) return true;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }
        // The serialized fields of a type, base types first.
        internal static FieldInfo[] SerializedFields(Type type)
        {
            FieldInfo[] r;
            lock (s_Fields)
                if (s_Fields.TryGetValue(type, out r)) return r;
            var chain = new List<Type>();
            for (var t = type; t != null && !IsCoreBase(t); t = t.BaseType) chain.Insert(0, t);
            r = chain.SelectMany(t => t.GetFields(Flags)).Where(IsSerialized).ToArray();
            lock (s_Fields) s_Fields[type] = r;
            return r;
        }

        internal static Type FindType(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            Type t;
            lock (s_Types)
                if (s_Types.TryGetValue(name, out t)) return t;
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] ts;
                try { ts = a.GetTypes(); } catch (ReflectionTypeLoadException e) { ts = e.Types.Where(x => x != null).ToArray(); }
                // by its short name, only the engine's objects and parts (other libraries in the process hold classes so named)
                t = ts.FirstOrDefault(x => x.FullName == name) ?? ts.FirstOrDefault(x => x.Name == name && typeof(Object).IsAssignableFrom(x));
                if (t != null) break;
            }
            lock (s_Types) s_Types[name] = t;
            return t;
        }

        // A blank child object of host, in its scene (with a RectTransform under a RectTransform). One named for a prefab
        // (gridItemPrefab, prefabSeed) is what the code instantiates: a prefab asset, as the scene held it, not in the scene.
        internal static GameObject MakeChild(GameObject host, string name, int depth)
        {
            var g = new GameObject(name);
            bool prefab = name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
            g.m_Blank = true; g.m_BlankDepth = prefab ? 0 : depth; // a prefab is a root of its own
            if (host.m_IsAsset || prefab) g.MakeAsset();
            if (host.m_Transform is RectTransform) g.AddComponent<RectTransform>();
            if (!prefab) g.m_Transform.SetParent(host.m_Transform, false);
            SceneValues.MakeChildren(g, g.m_BlankDepth);
            return g;
        }

        internal static void Fill(Component c, int depth)
        {
            // a part of the UI (the scene value "transform RectTransform" names it) has a RectTransform
            string held;
            if (!(c is Transform) && !(c.m_GameObject.m_Transform is RectTransform) && SceneValues.TryGet(c.m_GameObject, "transform", out held) && held == "RectTransform")
                c.m_GameObject.AddComponent<RectTransform>();
            SceneValues.BeginBuild();
            try { FillObject(c, c.m_GameObject, depth); }
            finally { SceneValues.EndBuild(); }
        }
        internal static void FillPlain(object target, int depth) { FillObject(target, null, depth); }
        internal static void FillData(object target, GameObject host, int depth) { FillObject(target, host, depth); }

        static void FillObject(object target, GameObject host, int depth)
        {
            foreach (var f in SerializedFields(target.GetType()))
            {
                string held;
                if (target is Component && SceneValues.TryGet(host, f.Name, out held))
                {
                    SceneValues.Set(target, f, host, held, depth);
                    continue;
                }
                if (target is Component && (typeof(Object).IsAssignableFrom(f.FieldType) || typeof(IList).IsAssignableFrom(f.FieldType)) && SetByOwnCode(f)) continue;
                object v = f.GetValue(target);
                if (v is IList entries && entries.Count == 0 && IsDataList(f.FieldType) && host != null)
                {
                    // The entries a scene held for a list of data (an initializer leaves it empty): one, blank.
                    object entry = Make(f.FieldType.GetGenericArguments()[0], f.Name, host, depth);
                    if (entry != null) entries.Add(entry);
                    continue;
                }
                if (v is IList made && made.Count > 0 && host != null && IsData(f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType.IsGenericType ? f.FieldType.GetGenericArguments()[0] : null))
                {
                    // The entries of data that an initializer made or sized (new Step { Anime = .. }, new Hand[3]): the scene
                    // held each, with its parts (Unity holds no empty entry).
                    var element = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType.GetGenericArguments()[0];
                    for (int i = 0; i < made.Count; i++)
                        if (made[i] == null) made[i] = Make(element, f.Name, host, depth); else FillObject(made[i], host, depth + 1);
                    continue;
                }
                if (v is Array slots && host != null && IsPart(f.FieldType.GetElementType()))
                {
                    // The parts a scene held in the slots of an array that an initializer sized (new Image[4]).
                    for (int i = 0; i < slots.Length; i++)
                        if (slots.GetValue(i) == null) slots.SetValue(Make(f.FieldType.GetElementType(), f.Name + i, host, depth), i);
                    continue;
                }
                if (v != null && !(v is Object && !(Object)v)) continue;
                object n = Make(f.FieldType, f.Name, host, depth);
                if (n != null) f.SetValue(target, n);
            }
        }

        static bool IsDataList(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && IsData(t.GetGenericArguments()[0]);
        }

        static bool IsData(Type e)
        {
            return e != null && e.IsClass && !typeof(Object).IsAssignableFrom(e) && e != typeof(string) && e.IsDefined(typeof(SerializableAttribute), false);
        }

        static bool IsPart(Type t) { return t == typeof(GameObject) || (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract); }

        // Whether a component holds UI parts (a RectTransform or a UI control among its serialized fields).
        internal static bool HoldsUi(Type type)
        {
            return SerializedFields(type).Any(f =>
            {
                var t = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
                return t == typeof(RectTransform) || typeof(EventSystems.UIBehaviour).IsAssignableFrom(t);
            });
        }

        // Art that a scene held (textures, sprites, sounds, materials, animation clips): a blank placeholder.
        internal static bool IsArt(Type t)
        {
            return t == typeof(Texture) || t == typeof(Texture2D) || t == typeof(Sprite) || t == typeof(AudioClip) || t == typeof(Material) || t == typeof(AnimationClip);
        }

        static readonly Dictionary<Type, HashSet<(Module, int)>> s_SetFields = new Dictionary<Type, HashSet<(Module, int)>>();
        static readonly Dictionary<short, System.Reflection.Emit.OpCode> s_OpCodes = typeof(System.Reflection.Emit.OpCodes)
            .GetFields(BindingFlags.Public | BindingFlags.Static).Select(f => (System.Reflection.Emit.OpCode)f.GetValue(null))
            .ToDictionary(o => o.Value);

        // Whether the code of the field's class (its methods, coroutines and lambdas) stores into it (null aside): such a field
        // holds what the code makes at run time, not what a scene held, so it stays empty.
        static bool SetByOwnCode(FieldInfo f)
        {
            if (f.DeclaringType.Assembly == typeof(Blank).Assembly) return false; // the engine's own parts: a scene sets them
            HashSet<(Module, int)> set;
            var key = (f.Module, f.MetadataToken);
            lock (s_SetFields)
                if (s_SetFields.TryGetValue(f.DeclaringType, out set)) return set.Contains(key);
            set = new HashSet<(Module, int)>();
            foreach (var t in new[] { f.DeclaringType }.Concat(f.DeclaringType.GetNestedTypes(Flags)))
                foreach (var m in t.GetMethods(Flags).Cast<MethodBase>().Concat(t.GetConstructors(Flags)).Where(m => !m.IsConstructor || t != f.DeclaringType))
                    StoredFields(m, set);
            lock (s_SetFields) s_SetFields[f.DeclaringType] = set;
            return set.Contains(key);
        }

        static void StoredFields(MethodBase m, HashSet<(Module, int)> into)
        {
            byte[] il;
            try { il = m.GetMethodBody()?.GetILAsByteArray(); } catch (Exception) { return; }
            if (il == null) return;
            var last = System.Reflection.Emit.OpCodes.Nop;
            for (int i = 0; i < il.Length;)
            {
                short code = il[i] == 0xFE && i + 1 < il.Length ? (short)(0xFE00 | il[i + 1]) : il[i];
                System.Reflection.Emit.OpCode op;
                if (!s_OpCodes.TryGetValue(code, out op)) return;
                i += op.Size;
                bool storesNull = last == System.Reflection.Emit.OpCodes.Ldnull; // letting go of a part is not making one
                last = op;
                if (op == System.Reflection.Emit.OpCodes.Stfld && !storesNull)
                {
                    try
                    {
                        var fi = m.Module.ResolveField(BitConverter.ToInt32(il, i), m.DeclaringType.GetGenericArguments(), m.IsGenericMethod ? m.GetGenericArguments() : null);
                        if (fi != null) into.Add((fi.Module, fi.MetadataToken));
                    }
                    catch (Exception) { }
                }
                switch (op.OperandType)
                {
                    case System.Reflection.Emit.OperandType.InlineNone: break;
                    case System.Reflection.Emit.OperandType.ShortInlineBrTarget:
                    case System.Reflection.Emit.OperandType.ShortInlineI:
                    case System.Reflection.Emit.OperandType.ShortInlineVar: i += 1; break;
                    case System.Reflection.Emit.OperandType.InlineVar: i += 2; break;
                    case System.Reflection.Emit.OperandType.InlineI8:
                    case System.Reflection.Emit.OperandType.InlineR: i += 8; break;
                    case System.Reflection.Emit.OperandType.InlineSwitch: i += 4 + 4 * BitConverter.ToInt32(il, i); break;
                    default: i += 4; break;
                }
            }
        }

        static object Make(Type ft, string name, GameObject host, int depth)
        {
            if (ft == typeof(string)) return "";
            if (IsArt(ft) || (typeof(ScriptableObject).IsAssignableFrom(ft) && !ft.IsAbstract)) return host == null ? null : Resources.Blank(name, ft);
            if (ft.IsArray && host != null && (IsArt(ft.GetElementType()) || IsPart(ft.GetElementType())))
            {
                object part = Make(ft.GetElementType(), name, host, depth);
                var parts = Array.CreateInstance(ft.GetElementType(), part == null ? 0 : 1);
                if (part != null) parts.SetValue(part, 0);
                return parts;
            }
            if (ft.IsArray) return Array.CreateInstance(ft.GetElementType(), 0);
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(ft);
                object entry = host != null && IsDataList(ft) ? Make(ft.GetGenericArguments()[0], name, host, depth) : null;
                if (entry != null) list.Add(entry);
                return list;
            }
            if (typeof(Object).IsAssignableFrom(ft))
            {
                if (host == null && !ft.IsAbstract && IsPart(ft))
                {
                    // a prefab that a data asset refers to: a blank prefab
                    var prefab = GameObject.CreateAsset(name);
                    return ft == typeof(GameObject) ? (object)prefab : prefab.GetComponent(ft);
                }
                if (host == null || depth >= MaxDepth || ft.IsAbstract || ft.IsInterface) return null;
                if (ft == typeof(GameObject)) return MakeChild(host, name, depth + 1);
                if (typeof(Component).IsAssignableFrom(ft)) return MakeChild(host, name, depth + 1).AddComponent(ft);
                return null;
            }
            if (ft.IsClass && !ft.IsAbstract && ft.IsDefined(typeof(SerializableAttribute), false) && depth < MaxDepth + 2
                && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                && !typeof(IDictionary).IsAssignableFrom(ft))
            {
                object o = Activator.CreateInstance(ft, true);
                FillObject(o, host, depth + 1);
                return o;
            }
            return null;
        }

        // Builds a blank root object with the given component (a scene's root); public for the player and tests.
        public static GameObject BuildRoot(string name, Type component)
        {
            var g = new GameObject(name);
            g.m_Blank = true;
            if (component != null) g.AddComponent(component);
            SceneValues.MakeChildren(g, 0);
            return g;
        }
    }
}
