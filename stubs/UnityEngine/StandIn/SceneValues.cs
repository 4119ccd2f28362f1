// Stand-in only: the values and wiring that the scenes and prefabs held, read from one plain file that ships beside the
// program (Resources/SceneValues.txt). Each line: the object's path of names, its field, and the value, split by tabs.
// The path starts at the scene's or prefab's root object, or at an object that carries the named component
// (BottomMenu/btnRoom names the btnRoom under any bottom menu); "(Clone)" is left out. A value is parsed for the
// field's type: an enum by name, a number, a bool, a string as it stands, an array or list of parts as names of blank
// children made for it (a,b,c; a name may add the class of the part's component, a:Class), a part as the class of the
// component that the scene's object carried (one derived from the field's type) or as the path of names of another
// object of the same scene or prefab that it pointed at (Root/a/b, Root/a/b:Class, or Root:Class for a part on the root
// itself), else JSON. Blank applies the line when it builds the object's component blank; # starts a comment. A line
// whose field is "tag" names a child that the scene or prefab held with that tag (Owner/child, Owner the class of a
// component on the object above it): the child is made blank with its tag when that component is built blank, for the
// code that finds it by its tag.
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

        internal static void MakeTagged(Component c, int depth)
        {
            List<KeyValuePair<string, string>> list;
            if (!Table.TryGetValue("tag", out list)) return;
            foreach (var e in list)
            {
                int slash = e.Key.LastIndexOf('/');
                if (slash <= 0 || e.Key.Substring(0, slash) != c.GetType().Name) continue;
                string child = e.Key.Substring(slash + 1);
                if (!c.transform.m_Children.Exists(t => t.name == child)) Blank.MakeChild(c.gameObject, child, depth + 1).tag = e.Value;
            }
        }

        // The object at a path of names from the root of host's scene object or prefab (the first name is the root's), made
        // blank where the scene held it and nothing has made it yet.
        static GameObject PartAt(GameObject host, string[] names)
        {
            var t = host.transform;
            while (t.parent != null) t = t.parent;
            for (int i = 1; i < names.Length; i++) t = Blank.MakePart(t.gameObject, names[i], t.gameObject.m_BlankDepth + 1).transform;
            return t.gameObject;
        }

        internal static object Parse(Type ft, string value, GameObject host, int depth, string name)
        {
            if (ft == typeof(string)) return value;
            if (typeof(Component).IsAssignableFrom(ft) && (value.Contains("/") || value.Contains(":")))
            {
                var named = value.Split(':');
                return PartAt(host, named[0].Split('/')).GetComponent(named.Length > 1 ? Blank.FindType(named[1]) : ft);
            }
            if (typeof(Component).IsAssignableFrom(ft)) return Blank.MakePart(host, name, depth + 1).GetComponent(Blank.FindType(value));
            if (ft.IsEnum) return Enum.Parse(ft, value);
            if (ft.IsPrimitive) return Convert.ChangeType(value, ft, System.Globalization.CultureInfo.InvariantCulture);
            Type element = ft.IsArray ? ft.GetElementType()
                : ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) ? ft.GetGenericArguments()[0] : null;
            if (element != null && (element == typeof(GameObject) || typeof(Component).IsAssignableFrom(element)))
            {
                var names = value.Split(',').Select(n => n.Trim()).Where(n => n.Length > 0).ToArray();
                var parts = names.Select(n =>
                {
                    var named = n.Split(':');
                    var child = Blank.MakeChild(host, named[0], depth + 1);
                    return element == typeof(GameObject) ? (object)child : child.AddComponent(named.Length > 1 ? Blank.FindType(named[1]) : element);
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
