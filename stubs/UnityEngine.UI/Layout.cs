// Stand-in for the Unity engine (UnityEngine.UI layouts: LayoutGroup, Horizontal/Vertical/GridLayoutGroup, LayoutElement,
// ContentSizeFitter, LayoutUtility): hold their settings; preferred sizes are summed from the children (a LayoutElement's
// values, else a Text's measure, else the child's rect); a ContentSizeFitter sizes its rect to the preferred size at the
// end of each frame. Children are not moved.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// This lacks Unity's layoutPriority and its CalculateLayoutInputHorizontal and
    /// CalculateLayoutInputVertical methods.
    /// </summary>
    public interface ILayoutElement
    {
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
    }

    public static class LayoutUtility
    {
        static bool Ignored(RectTransform rt)
        {
            foreach (var e in Own.Of<LayoutElement>(rt)) if (e.isActiveAndEnabled && e.ignoreLayout) return true;
            return false;
        }

        internal static List<RectTransform> Children(RectTransform rt)
        {
            var list = new List<RectTransform>();
            foreach (Transform t in rt)
            {
                var c = t as RectTransform;
                if (c != null && c.gameObject.activeInHierarchy && !Ignored(c)) list.Add(c);
            }
            return list;
        }

        static float Get(RectTransform rt, int axis, bool preferred)
        {
            float best = -1f;
            foreach (var b in Own.Of<Behaviour>(rt))
            {
                var le = b as ILayoutElement;
                if (le == null || !b.isActiveAndEnabled) continue;
                float v = axis == 0 ? (preferred ? le.preferredWidth : le.minWidth) : (preferred ? le.preferredHeight : le.minHeight);
                // A LayoutElement's value at or above zero wins outright, and m_LayoutPriority is
                // never read. Unity picks the element with the highest layoutPriority and takes
                // the largest value among equals.
                if (b is LayoutElement) { if (v >= 0f) return v; continue; }
                if (v > best) best = v;
            }
            return best;
        }

        public static float GetMinSize(RectTransform rect, int axis) { return Mathf.Max(0f, Get(rect, axis, false)); }
        public static float GetPreferredSize(RectTransform rect, int axis)
        {
            float v = Get(rect, axis, true);
            // When no element gives a preferred size, this falls back to the rect's current size.
            // Unity falls back to zero, leaving only the min size.
            if (v < 0f) v = axis == 0 ? rect.rect.width : rect.rect.height;
            return Mathf.Max(GetMinSize(rect, axis), v);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour, ILayoutElement
    {
        [SerializeField] bool m_IgnoreLayout;
        [SerializeField] float m_MinWidth = -1f, m_MinHeight = -1f, m_PreferredWidth = -1f, m_PreferredHeight = -1f, m_FlexibleWidth = -1f, m_FlexibleHeight = -1f;
        [SerializeField] int m_LayoutPriority = 1;

        public virtual bool ignoreLayout { get { return m_IgnoreLayout; } set { m_IgnoreLayout = value; } }
        public virtual float minWidth { get { return m_MinWidth; } set { m_MinWidth = value; } }
        public virtual float minHeight { get { return m_MinHeight; } set { m_MinHeight = value; } }
        public virtual float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; } }
        public virtual float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
        public virtual float flexibleWidth { get { return m_FlexibleWidth; } set { m_FlexibleWidth = value; } }
        public virtual float flexibleHeight { get { return m_FlexibleHeight; } set { m_FlexibleHeight = value; } }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();

        public RectOffset padding { get { return m_Padding; } set { m_Padding = value; } }
        protected RectTransform rectTransform { get { return transform as RectTransform; } }
        protected List<RectTransform> rectChildren { get { return LayoutUtility.Children(rectTransform); } }

        // The size along an axis that the children need: summed along the group's own axis, the largest across it.
        protected abstract float Measure(int axis, bool preferred);

        public virtual float minWidth { get { return Measure(0, false); } }
        public virtual float preferredWidth { get { return Measure(0, true); } }
        /// <summary>
        /// This is always -1 here; Unity's horizontal and vertical groups derive it from their
        /// children's flexible sizes.
        /// </summary>
        public virtual float flexibleWidth { get { return -1f; } }
        public virtual float minHeight { get { return Measure(1, false); } }
        public virtual float preferredHeight { get { return Measure(1, true); } }
        public virtual float flexibleHeight { get { return -1f; } }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        [SerializeField] protected bool m_ChildForceExpandWidth = true, m_ChildForceExpandHeight = true;
        public bool childForceExpandWidth { get { return m_ChildForceExpandWidth; } set { m_ChildForceExpandWidth = value; } }
        public bool childForceExpandHeight { get { return m_ChildForceExpandHeight; } set { m_ChildForceExpandHeight = value; } }

        protected abstract bool isVertical { get; }

        protected override float Measure(int axis, bool preferred)
        {
            var children = rectChildren;
            float total = 0f;
            bool along = (axis == 1) == isVertical;
            foreach (var c in children)
            {
                float s = preferred ? LayoutUtility.GetPreferredSize(c, axis) : LayoutUtility.GetMinSize(c, axis);
                total = along ? total + s : Mathf.Max(total, s);
            }
            if (along && children.Count > 1) total += m_Spacing * (children.Count - 1);
            return total + (axis == 0 ? padding.horizontal : padding.vertical);
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { protected override bool isVertical { get { return false; } } }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }

        [SerializeField] protected Vector2 m_CellSize = new Vector2(100f, 100f);
        [SerializeField] protected Vector2 m_Spacing = Vector2.zero;
        [SerializeField] protected Constraint m_Constraint = Constraint.Flexible;
        [SerializeField] protected int m_ConstraintCount = 2;

        public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; } }
        public Constraint constraint { get { return m_Constraint; } set { m_Constraint = value; } }
        public int constraintCount { get { return m_ConstraintCount; } set { m_ConstraintCount = Mathf.Max(1, value); } }

        protected override float Measure(int axis, bool preferred)
        {
            int n = rectChildren.Count;
            int columns, rows;
            if (m_Constraint == Constraint.FixedColumnCount) { columns = m_ConstraintCount; rows = (n + columns - 1) / columns; }
            else if (m_Constraint == Constraint.FixedRowCount) { rows = m_ConstraintCount; columns = (n + rows - 1) / rows; }
            else
            {
                float width = rectTransform.rect.width - padding.horizontal;
                columns = Mathf.Max(1, Mathf.FloorToInt((width + m_Spacing.x + 0.001f) / (m_CellSize.x + m_Spacing.x)));
                // Width uses ceil(sqrt(n)) columns for both the min and the preferred size; for
                // example, 5 children give 3 columns. Unity takes a single column for the min
                // width.
                if (axis == 0) columns = Mathf.Max(1, Mathf.CeilToInt(Mathf.Sqrt(n)));
                rows = (n + columns - 1) / columns;
            }
            int count = axis == 0 ? columns : rows;
            float cell = axis == 0 ? m_CellSize.x : m_CellSize.y;
            float gap = axis == 0 ? m_Spacing.x : m_Spacing.y;
            return (count > 0 ? count * cell + (count - 1) * gap : 0f) + (axis == 0 ? padding.horizontal : padding.vertical);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        [SerializeField] protected FitMode m_HorizontalFit = FitMode.Unconstrained;
        [SerializeField] protected FitMode m_VerticalFit = FitMode.Unconstrained;
        public FitMode horizontalFit { get { return m_HorizontalFit; } set { m_HorizontalFit = value; } }
        public FitMode verticalFit { get { return m_VerticalFit; } set { m_VerticalFit = value; } }

        public virtual void SetLayoutHorizontal() { Fit(0); }
        public virtual void SetLayoutVertical() { Fit(1); }

        void Fit(int axis)
        {
            var rt = transform as RectTransform;
            var mode = axis == 0 ? m_HorizontalFit : m_VerticalFit;
            if (rt == null || mode == FitMode.Unconstrained) return;
            float size = mode == FitMode.MinSize ? LayoutUtility.GetMinSize(rt, axis) : LayoutUtility.GetPreferredSize(rt, axis);
            rt.SetSizeWithCurrentAnchors(axis == 0 ? RectTransform.Axis.Horizontal : RectTransform.Axis.Vertical, size);
        }

        /// <summary>
        /// This refits on every frame, while Unity refits only when a layout rebuild is marked.
        /// </summary>
        void LateUpdate() { SetLayoutHorizontal(); SetLayoutVertical(); }
    }
}
