// Stand-in helper (not in Unity): the components of one object found without the blank-object rule of GetComponents
// (which adds the asked component to a blank object that lacks it).
using System.Collections.Generic;

namespace UnityEngine.UI
{
    internal static class Own
    {
        public static List<T> Of<T>(Component c)
        {
            var list = new List<T>();
            if (c == null) return list;
            foreach (var x in c.GetComponentsInParent<T>(true))
            {
                var comp = x as Component;
                if (comp != null && comp.gameObject == c.gameObject) list.Add(x);
            }
            return list;
        }
    }
}
