// Stand-in for the Unity engine (UnityEngine.Serialization.FormerlySerializedAsAttribute): the field's old name for the
// scene and prefab data, which are not read here.
using System;

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        readonly string m_oldName;
        public FormerlySerializedAsAttribute(string oldName) { m_oldName = oldName; }
    }
}
