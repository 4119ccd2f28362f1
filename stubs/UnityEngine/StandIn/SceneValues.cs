// Stand-in only: the values and wiring that the scenes and prefabs held, read from one plain file that ships beside the
// program (Resources/SceneValues.txt). Each line: the object's path of names, its field, and the value, split by tabs.
// The path starts at the scene's or prefab's root object, or at an object that carries the named component (BottomMenu/btnRoom
// names the btnRoom under any bottom menu); "(Clone)" is left out. A value is parsed for the field's type: an enum by name,
// a number, a bool, a string as it stands, an array or list of art (clips, sprites...) as the names of blank placeholders,
// JSON for the rest (in data that holds parts, each part as a string, as below). A part (a component or GameObject field),
// or each entry of a list of parts (a,b,c), is one of:
//   name, a/b/name      a blank child so named (under blank objects a and b) carrying the field's class;
//   name:Class          the same, carrying the named class (one derived from the field's);
//   Class               (a single part) a blank child named after the field, carrying the named class;
//   .                   the object that holds the field;
//   @Root/a/b           the part that the scene pointed at elsewhere in the same root (or below the object above that
//                       carries the class Root), set once the root is built;
//   ... (off)           (after a made part) the scene held it inactive;
//   ... (only)          (after a made part) it holds the class the scene named and no other part is added to it on ask.
// The field "transform" with the value RectTransform makes the object a part of the UI. Blank applies the line when it
// builds the object's component blank; # starts a comment. The field "children" names
// the children that the scene held under a blank object (the cells of a scroll's content): a list of parts as above.
// A path "tag:Tag" with the field "components" names an object that the code finds by its tag (Tagged).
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

        // An object that the scene held and the code finds by its tag, built blank when first asked for: the line
        // "tag:Tag<TAB>components<TAB>Type,Type" (its components).
        internal static GameObject Tagged(string tag)
        {
            List<KeyValuePair<string, string>> list;
            if (!Table.TryGetValue("components", out list)) return null;
            foreach (var e in list)
            {
                if (e.Key != "tag:" + tag) continue;
                var g = Blank.BuildRoot(tag, null);
                g.tag = tag;
                foreach (var n in e.Value.Split(',')) g.AddComponent(Blank.FindType(n.Trim()));
                return g;
            }
            return null;
        }

        static bool IsPart(Type t) { return t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t); }

        // A part made for a field (field: its name, for a single part) or for an entry of a list of parts (field null).
        static object Part(GameObject host, string spec, Type t, int depth, string field)
        {
            if (spec == ".") return t == typeof(GameObject) ? (object)host : host.GetComponent(t);
            bool off = spec.EndsWith(" (off)", StringComparison.Ordinal), only = spec.EndsWith(" (only)", StringComparison.Ordinal);
            if (off || only) spec = spec.Substring(0, spec.LastIndexOf(' '));
            int colon = spec.IndexOf(':');
            Type named = colon >= 0 ? Blank.FindType(spec.Substring(colon + 1)) : null;
            if (colon < 0 && field != null && t != typeof(GameObject))
            {
                var asClass = Blank.FindType(spec);
                if (asClass != null && t.IsAssignableFrom(asClass)) { named = asClass; spec = field; }
            }
            var names = (colon < 0 ? spec : spec.Substring(0, colon)).Split('/');
            for (int i = 0; i < names.Length - 1; i++) host = Blank.MakeChild(host, names[i], ++depth);
            var child = Blank.MakeChild(host, names[names.Length - 1], depth + 1);
            if (off) child.SetActive(false);
            if (named != null && t == typeof(GameObject)) child.AddComponent(named);
            var part = t == typeof(GameObject) ? (object)child : child.AddComponent(named ?? t);
            if (only) child.m_Blank = false;
            return part;
        }

        // The children that the scene held under this object, named by the field "children" (name, or name:Class). Each is
        // a prefab's copy placed there (the cells of a scroll), built blank from its own top as the prefab is.
        internal static void MakeChildren(GameObject g, int depth)
        {
            string value;
            if (!TryGet(g, "children", out value)) return;
            foreach (var entry in value.Split(','))
                Part(g, entry.Trim(), entry.IndexOf(':') < 0 ? typeof(GameObject) : typeof(Component), -1, null);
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

        // Sets the field from the line's value; a reference to a part elsewhere waits for the end of the build.
        internal static void Set(object target, FieldInfo f, GameObject host, string value, int depth)
        {
            if (!value.StartsWith("@", StringComparison.Ordinal)) { f.SetValue(target, Parse(f.FieldType, value, host, depth, f.Name)); return; }
            s_Pending.Add(() =>
            {
                var root = host.transform;
                while (root.parent != null) root = root.parent;
                var names = value.Substring(1).Split('/');
                Transform t = Plain(root.name) == names[0] ? root : null;
                for (var a = host.transform; t == null && a != null; a = a.parent) if (a.gameObject.m_Components.Any(c => c.GetType().Name == names[0])) t = a;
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

        static bool HoldsParts(Type t)
        {
            return t.IsClass && !typeof(Object).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false)
                && Blank.SerializedFields(t).Any(f => IsPart(f.FieldType) || (f.FieldType.IsArray && IsPart(f.FieldType.GetElementType())));
        }

        static object DataWithParts(Newtonsoft.Json.Linq.JToken json, Type t, GameObject host, int depth)
        {
            if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
            {
                var e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var items = json.Select(j => DataWithParts(j, e, host, depth)).ToArray();
                var list = t.IsArray ? (IList)Array.CreateInstance(e, items.Length) : (IList)Activator.CreateInstance(t);
                for (int i = 0; i < items.Length; i++) if (t.IsArray) list[i] = items[i]; else list.Add(items[i]);
                return list;
            }
            object o = Activator.CreateInstance(t, true);
            foreach (var f in Blank.SerializedFields(t))
            {
                var v = json[f.Name];
                if (v == null) continue;
                bool part = IsPart(f.FieldType) || (f.FieldType.IsArray && IsPart(f.FieldType.GetElementType()));
                f.SetValue(o, part ? Parse(f.FieldType, (string)v, host, depth, f.Name) : v.ToObject(f.FieldType));
            }
            Blank.FillData(o, host, depth + 1);
            return o;
        }

        static object Parse(Type ft, string value, GameObject host, int depth, string field)
        {
            if (ft == typeof(string)) return value;
            if (ft.IsEnum) return Enum.Parse(ft, value);
            if (ft.IsPrimitive) return Convert.ChangeType(value, ft, System.Globalization.CultureInfo.InvariantCulture);
            if (IsPart(ft)) return Part(host, value.Trim(), ft, depth, field);
            Type element = ft.IsArray ? ft.GetElementType()
                : ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) ? ft.GetGenericArguments()[0] : null;
            if (element != null && typeof(Object).IsAssignableFrom(element) && !IsPart(element))
            {
                // art (clips, sprites...) that the scene held, by names: blank placeholders
                var art = value.Split(',').Select(n => n.Trim()).Where(n => n.Length > 0).Select(n => Resources.Blank(n, element)).ToArray();
                var a = Array.CreateInstance(element, art.Length);
                for (int i = 0; i < art.Length; i++) a.SetValue(art[i], i);
                if (ft.IsArray) return a;
                var l = (IList)Activator.CreateInstance(ft);
                foreach (var p in art) l.Add(p);
                return l;
            }
            if (element != null && IsPart(element))
            {
                var parts = value.Split(',').Select(n => n.Trim()).Where(n => n.Length > 0).Select(n => Part(host, n, element, depth, null)).ToArray();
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
            // data holding parts (Hand { Images, Button }): JSON in which each part is given as above
            if (HoldsParts(element ?? ft)) return DataWithParts(Newtonsoft.Json.Linq.JToken.Parse(value), ft, host, depth);
            // data as Unity serializes it (public and [SerializeField] fields); a data asset's own JSON as it stands
            return typeof(Object).IsAssignableFrom(ft) ? Newtonsoft.Json.JsonConvert.DeserializeObject(value, ft) : JsonUtility.FromJson(value, ft);
        }
    }
}
