// Stand-in for the Unity engine (UnityEngine.Transform): not the engine; the object hierarchy (parent, children, sibling
// order, Find by path; on a blank object, Find and GetChild give the children that its code asks for) and local/world
// position, rotation and scale with real math for the program's code.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal List<Transform> m_Children = new List<Transform>();
        internal Vector3 m_LocalPosition = Vector3.zero;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;

        protected internal Transform() { }

        public bool hasChanged { get; set; }
        public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }
        public Transform root { get { var t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }
        public int childCount { get { return m_Children.Count; } }
        public Transform GetChild(int index)
        {
            // a blank object held the children that its code takes by index
            while (index >= m_Children.Count && index >= 0 && m_GameObject.m_Blank) StandIn.Blank.MakeChild(m_GameObject, "child" + m_Children.Count, m_GameObject.m_BlankDepth + 1);
            if (index < 0 || index >= m_Children.Count) throw new UnityException("Transform child out of bounds");
            return m_Children[index];
        }
        public IEnumerator GetEnumerator() { return m_Children.ToArray().GetEnumerator(); }

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == this) return;
            if (p != null && p.IsChildOf(this)) { Debug.LogError("Cannot make a Transform its own descendant"); return; }
            Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
            bool wasActive = m_GameObject.activeInHierarchy;
            if (m_Parent != null) Life.RemoveRef(m_Parent.m_Children, this);
            m_Parent = p;
            if (p != null)
            {
                p.m_Children.Add(this);
                if (!m_GameObject.m_IsAsset) m_GameObject.SetSceneRecursive(p.m_GameObject.m_Scene);
            }
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                Vector3 ps = p != null ? p.lossyScale : Vector3.one;
                m_LocalScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            hasChanged = true;
            bool nowActive = m_GameObject.activeInHierarchy;
            if (wasActive != nowActive) { if (nowActive) Life.Activate(m_GameObject); else Life.Deactivate(m_GameObject); }
            Life.ParentChanged(this);
        }
        static float Div(float a, float b) { return b == 0f ? a : a / b; }

        public Transform Find(string path)
        {
            if (path == null) return null;
            var t = this;
            foreach (var part in path.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (var c in t.m_Children) if (c.m_GameObject.name == part) { next = c; break; }
                if (next == null)
                {
                    // a blank object (scene or prefab stand-in) grows the children that the code looks for
                    if (!t.m_GameObject.m_Blank) return null;
                    next = Blank.MakeChild(t.m_GameObject, part, t.m_GameObject.m_BlankDepth + 1).transform;
                }
                t = next;
            }
            return t;
        }
        public Transform FindChild(string path) { return Find(path); }
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.m_Parent) if (t == p) return true; return false; }

        public int GetSiblingIndex() { return m_Parent != null ? Life.IndexOfRef(m_Parent.m_Children, this) : Life.RootIndex(this); }
        public void SetSiblingIndex(int index)
        {
            // Here a root object keeps its place because the method returns at once, while Unity
            // moves a root object among the scene's root objects.
            if (m_Parent == null) return;
            var l = m_Parent.m_Children; Life.RemoveRef(l, this);
            l.Insert(Mathf.Clamp(index, 0, l.Count), this);
            Life.ParentChanged(this);
        }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        // ---- local values ----
        public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; hasChanged = true; } }
        public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = Quaternion.Normalize(value); hasChanged = true; } }
        public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; hasChanged = true; } }
        public Vector3 localEulerAngles { get { return m_LocalRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

        // ---- world values ----
        public Vector3 position
        {
            get { return m_Parent != null ? m_Parent.TransformPoint(m_LocalPosition) : m_LocalPosition; }
            set { localPosition = m_Parent != null ? m_Parent.InverseTransformPoint(value) : value; }
        }
        public Quaternion rotation
        {
            get { return m_Parent != null ? m_Parent.rotation * m_LocalRotation : m_LocalRotation; }
            set { localRotation = m_Parent != null ? Quaternion.Inverse(m_Parent.rotation) * value : value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 lossyScale { get { return m_Parent != null ? Vector3.Scale(m_Parent.lossyScale, m_LocalScale) : m_LocalScale; } }
        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var m = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
                return m_Parent != null ? m_Parent.localToWorldMatrix * m : m;
            }
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = m_LocalRotation * Vector3.Scale(m_LocalScale, p) + m_LocalPosition;
            return m_Parent != null ? m_Parent.TransformPoint(v) : v;
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = m_Parent != null ? m_Parent.InverseTransformPoint(p) : p;
            v = Quaternion.Inverse(m_LocalRotation) * (v - m_LocalPosition);
            return new Vector3(Div(v.x, m_LocalScale.x), Div(v.y, m_LocalScale.y), Div(v.z, m_LocalScale.z));
        }
        public void Rotate(Vector3 euler) { Rotate(euler, Space.Self); }
        public void Rotate(Vector3 euler, Space relativeTo)
        {
            var q = Quaternion.Euler(euler);
            if (relativeTo == Space.Self) localRotation = m_LocalRotation * q;
            else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z), Space.Self); }
    }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }
}
