// Stand-in for the Unity engine (UnityEngine.ScriptableObject): not the engine; a data object made by CreateInstance
// (Awake and OnEnable called as Unity does) or loaded blank from Resources, for the program's code.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        internal static readonly List<ScriptableObject> s_Live = new List<ScriptableObject>();

        public static ScriptableObject CreateInstance(Type type) { return Create(type, true); }
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        internal static ScriptableObject Create(Type type, bool blank)
        {
            var s = (ScriptableObject)Activator.CreateInstance(type, true);
            s.name = "";
            if (blank) Blank.FillPlain(s, 0);
            s_Live.Add(s);
            Life.CallByName(s, "Awake");
            Life.CallByName(s, "OnEnable");
            return s;
        }
        internal override Object CloneObject()
        {
            var c = (ScriptableObject)base.CloneObject();
            Cloner.CopyInto(this, c);
            s_Live.Add(c);
            Life.CallByName(c, "Awake");
            Life.CallByName(c, "OnEnable");
            return c;
        }
    }
}
