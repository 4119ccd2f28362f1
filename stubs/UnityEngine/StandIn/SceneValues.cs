// Stand-in only: the values and wiring that the scenes and prefabs held, read from one plain file that ships beside the
// program (Resources/SceneValues.txt). Each line: the object's path of names, its field, and the value, split by tabs.
// The path starts at the scene's or prefab's root object, or at an object that carries the named component (BottomMenu/btnRoom
// names the btnRoom under any bottom menu); "(Clone)" is left out. A value is parsed for the field's type: an enum by name,
// a number, a bool, a string as it stands, an array or list of parts as names of blank children made for it (a,b,c; name:Class
// where the field names a base class), of art (clips, sprites...) as names of blank placeholders, a part by the name of its
// class (for a field of a base class), another object of the same scene or prefab as /its/path/from/the/root, else JSON.
// The field "transform" with the value RectTransform makes the object a part of the UI. Blank applies the line when it
// builds the object's component blank; # starts a comment.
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

        // Another object of the same scene or prefab, "/path/from/root": set now if it is built, else once Blank builds it.
        static readonly List<(object target, FieldInfo field, GameObject root, string path)> s_Pending = new List<(object, FieldInfo, GameObject, string)>();

        internal static void Set(object target, FieldInfo f, string value, GameObject host, int depth)
        {
            if (!value.StartsWith("/", StringComparison.Ordinal) || !typeof(Component).IsAssignableFrom(f.FieldType))
            {
                f.SetValue(target, Parse(f.FieldType, value, host, depth, f.Name));
                return;
            }
            var root = host.transform.root;
            var found = root.Find(value.Substring(1));
            var c = found != null ? found.GetComponent(f.FieldType) : null;
            if (c != null) f.SetValue(target, c);
            else lock (s_Pending) s_Pending.Add((target, f, root.gameObject, value.Substring(1)));
        }

        // A part that Blank has just built: the references that waited for it.
        internal static void Built(Component c)
        {
            lock (s_Pending)
            {
                if (s_Pending.Count == 0) return;
                string path = null;
                for (var t = c.transform; t.parent != null; t = t.parent) path = path == null ? t.name : t.name + "/" + path;
                s_Pending.RemoveAll(p =>
                {
                    if (p.root != c.transform.root.gameObject || p.path != path || !p.field.FieldType.IsInstanceOfType(c)) return false;
                    p.field.SetValue(p.target, c);
                    return true;
                });
            }
        }

        internal static object Parse(Type ft, string value, GameObject host, int depth, string name = null)
        {
            if (ft == typeof(string)) return value;
            if (typeof(Component).IsAssignableFrom(ft))
            {
                // a part whose class the field leaves open (an item prefab of some kind): the class it held, built blank
                var part = Blank.FindType(value);
                if (part != null && ft.IsAssignableFrom(part)) return Blank.MakeChild(host, name ?? value, depth + 1).AddComponent(part);
            }
            if (ft.IsEnum) return Enum.Parse(ft, value);
            if (ft.IsPrimitive) return Convert.ChangeType(value, ft, System.Globalization.CultureInfo.InvariantCulture);
            Type element = ft.IsArray ? ft.GetElementType()
                : ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) ? ft.GetGenericArguments()[0] : null;
            if (element != null && typeof(Object).IsAssignableFrom(element))
            {
                var names = value.Split(',').Select(n => n.Trim()).Where(n => n.Length > 0).ToArray();
                var parts = names.Select(n =>
                {
                    if (element != typeof(GameObject) && !typeof(Component).IsAssignableFrom(element)) return Resources.Blank(n, element);
                    int colon = n.IndexOf(':');
                    var part = colon > 0 ? Blank.FindType(n.Substring(colon + 1)) : element;
                    var child = Blank.MakeChild(host, colon > 0 ? n.Substring(0, colon) : n, depth + 1);
                    return element == typeof(GameObject) ? (object)child : child.AddComponent(part);
                }).ToArray();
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
