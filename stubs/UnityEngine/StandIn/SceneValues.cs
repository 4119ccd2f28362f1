// Stand-in only: the values and wiring that the scenes and prefabs held, read from one plain file that ships beside the
// program (Resources/SceneValues.txt). Each line: the object's path of names, its field, and the value, split by tabs.
// The path starts at the scene's or prefab's root object, or at an object that carries the named component (BottomMenu/btnRoom
// names the btnRoom under any bottom menu); "(Clone)" is left out. A value is parsed for the field's type: an enum by name,
// a number, a bool, a string as it stands, a part or an array or list of parts as names of blank children made for it
// (a,b,c; name:Class where the field names an abstract class; a/b under a blank a), a part held elsewhere in the same root as @path from the
// root (set once the root's parts are built), else JSON. Blank applies the line when it builds the object's component
// blank; # starts a comment.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine.StandIn
{
    public static class SceneValues
    {
        static Dictionary<string, List<KeyValuePair<string, string>>> s_ByField;

        // field name -> (path, value)
        static Dictionary<string, List<KeyValuePair<string, string>>> Table
        {
            get
            {
                if (s_ByField != null) return s_ByField;
                var t = new Dictionary<string, List<KeyValuePair<string, string>>>();
                string file = Path.Combine(AppContext.BaseDirectory, "Resources", "SceneValues.txt");
                if (File.Exists(file))
                    foreach (var line in File.ReadAllLines(file))
                    {
                        if (line.Length == 0 || line[0] == '#') continue;
                        var parts = line.Split(new[] { '\t' }, 3);
                        if (parts.Length < 3) continue;
                        List<KeyValuePair<string, string>> list;
                        if (!t.TryGetValue(parts[1], out list)) t[parts[1]] = list = new List<KeyValuePair<string, string>>();
                        list.Add(new KeyValuePair<string, string>(parts[0], parts[2]));
                    }
                return s_ByField = t;
            }
        }

        static string Plain(string name) { return name.EndsWith("(Clone)", StringComparison.Ordinal) ? name.Substring(0, name.Length - 7) : name; }

        // The names the object goes by from each object above it: the root's name or a component's class, then the names below.
        static IEnumerable<string> PathsOf(GameObject host)
        {
            string below = "";
            for (var t = host.transform; t != null; t = t.parent)
            {
                var g = t.gameObject;
                if (t.parent == null) yield return Plain(g.name) + below;
                foreach (var c in g.m_Components)
                    for (var ct = c.GetType(); ct != null && !Blank.IsCoreBase(ct); ct = ct.BaseType)
                        yield return ct.Name + below;
                below = "/" + Plain(g.name) + below;
            }
        }

        // The value a scene held for this field of a component on host, if the file names one.
        internal static bool TryGet(GameObject host, string field, out string value)
        {
            value = null;
            List<KeyValuePair<string, string>> list;
            if (host == null || !Table.TryGetValue(field, out list)) return false;
            var paths = new HashSet<string>(PathsOf(host));
            foreach (var e in list)
                if (paths.Contains(e.Key)) { value = e.Value; return true; }
            return false;
        }

        static bool IsPart(Type t) { return t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t); }

        // A blank child for a part: "name" or "name:Class"; a path of names (a/b) puts it under blank objects so named.
        static object Part(GameObject host, string spec, Type t, int depth)
        {
            int colon = spec.IndexOf(':');
            var names = (colon < 0 ? spec : spec.Substring(0, colon)).Split('/');
            for (int i = 0; i < names.Length - 1; i++) host = Blank.MakeChild(host, names[i], ++depth);
            var child = Blank.MakeChild(host, names[names.Length - 1], depth + 1);
            return t == typeof(GameObject) ? (object)child : child.AddComponent(colon < 0 ? t : Blank.FindType(spec.Substring(colon + 1)));
        }

        // Parts held elsewhere in the root (@path): set once the outermost blank build ends, when every part is there.
        static readonly List<Action> s_Pending = new List<Action>();
        static int s_Building;
        internal static void BeginBuild() { s_Building++; }
        internal static void EndBuild()
        {
            if (--s_Building > 0) return;
            var pending = s_Pending.ToArray();
            s_Pending.Clear();
            foreach (var set in pending) set();
        }

        internal static bool IsReference(string value) { return value.StartsWith("@", StringComparison.Ordinal); }

        internal static void Refer(object target, FieldInfo f, GameObject host, string value)
        {
            s_Pending.Add(() =>
            {
                var root = host.transform;
                while (root.parent != null) root = root.parent;
                var names = value.Substring(1).Split('/');
                Transform t = Plain(root.name) == names[0] ? root : null;
                for (int i = 1; i < names.Length && t != null; i++)
                {
                    Transform next = null;
                    foreach (Transform c in t) if (Plain(c.name) == names[i]) { next = c; break; }
                    t = next;
                }
                if (t == null) return;
                f.SetValue(target, f.FieldType == typeof(GameObject) ? (object)t.gameObject : t.gameObject.GetComponent(f.FieldType));
            });
        }

        internal static object Parse(Type ft, string value, GameObject host, int depth)
        {
            if (ft == typeof(string)) return value;
            if (ft.IsEnum) return Enum.Parse(ft, value);
            if (ft.IsPrimitive) return Convert.ChangeType(value, ft, System.Globalization.CultureInfo.InvariantCulture);
            if (IsPart(ft)) return Part(host, value.Trim(), ft, depth);
            Type element = ft.IsArray ? ft.GetElementType()
                : ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) ? ft.GetGenericArguments()[0] : null;
            if (element != null && IsPart(element))
            {
                var names = value.Split(',').Select(n => n.Trim()).Where(n => n.Length > 0).ToArray();
                var parts = names.Select(n => Part(host, n, element, depth)).ToArray();
                if (ft.IsArray)
                {
                    var a = Array.CreateInstance(element, parts.Length);
                    for (int i = 0; i < parts.Length; i++) a.SetValue(parts[i], i);
                    return a;
                }
                var l = (IList)Activator.CreateInstance(ft);
                foreach (var p in parts) l.Add(p);
                return l;
            }
            return Newtonsoft.Json.JsonConvert.DeserializeObject(value, ft);
        }
    }
}
