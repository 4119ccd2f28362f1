// Stand-in for the Unity engine (UnityEngine.Renderer, SpriteRenderer, MeshRenderer, MeshFilter, LineRenderer,
// TrailRenderer, ParticleSystemRenderer, UnityEngine.Rendering.SortingGroup): hold what is set on them (a renderer's
// material is its own copy of the shared one, as in Unity; a sprite's bounds follow its transform); draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SpriteDrawMode { Simple = 0, Sliced = 1, Tiled = 2 }

    public class Renderer : Component
    {
        bool m_Enabled = true;
        Material[] m_Shared = new Material[0];
        [System.NonSerialized] Material[] m_Instances;
        string m_SortingLayerName = "Default";

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public int sortingOrder { get; set; }
        /// <summary>
        /// Here the ID is the name's string hash masked to a non-negative value (0 for Default),
        /// not the ID Unity gives the layer in the project's sorting layers, and setting
        /// sortingLayerID leaves the name unchanged, while in Unity it changes sortingLayerName
        /// too.
        /// </summary>
        public string sortingLayerName { get { return m_SortingLayerName; } set { m_SortingLayerName = value ?? "Default"; sortingLayerID = m_SortingLayerName == "Default" ? 0 : m_SortingLayerName.GetHashCode() & 0x7fffffff; } }
        public int sortingLayerID { get; set; }

        protected virtual Material DefaultMaterial() { return new Material(Shader.Find("Sprites-Default")); }

        public Material sharedMaterial
        {
            get { return m_Shared.Length > 0 ? m_Shared[0] : null; }
            set { m_Shared = new[] { value }; m_Instances = null; }
        }

        public Material material
        {
            get { var m = materials; return m.Length > 0 ? m[0] : null; }
            set { sharedMaterial = value; m_Instances = new[] { value }; }
        }
        public Material[] materials
        {
            get
            {
                if (m_Instances == null)
                {
                    if (m_Shared.Length == 0) m_Shared = new[] { DefaultMaterial() };
                    m_Instances = new Material[m_Shared.Length];
                    for (int i = 0; i < m_Shared.Length; i++) m_Instances[i] = m_Shared[i] != null ? new Material(m_Shared[i]) { name = m_Shared[i].name + " (Instance)" } : null;
                    m_Shared = (Material[])m_Instances.Clone();
                }
                return (Material[])m_Instances.Clone();
            }
            set { m_Shared = value ?? new Material[0]; m_Instances = (Material[])m_Shared.Clone(); }
        }

        // The local box that the renderer covers (none for a plain renderer), placed by its transform.
        protected virtual Bounds LocalBounds() { return new Bounds(Vector3.zero, Vector3.zero); }
        public Bounds bounds
        {
            get
            {
                var lb = LocalBounds();
                var b = new Bounds(transform.TransformPoint(lb.center), Vector3.zero);
                var e = lb.extents;
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(lb.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
                return b;
            }
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public SpriteDrawMode drawMode { get; set; }
        public Vector2 size { get; set; } = Vector2.one;
        protected override Bounds LocalBounds()
        {
            if (sprite == null) return new Bounds(Vector3.zero, Vector3.zero);
            if (drawMode != SpriteDrawMode.Simple) return new Bounds(Vector3.zero, new Vector3(size.x, size.y, 0f));
            return sprite.bounds;
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public sealed class MeshRenderer : Renderer
    {
        // The box of the mesh that its MeshFilter holds.
        protected override Bounds LocalBounds()
        {
            var filter = gameObject.GetComponent<MeshFilter>();
            return filter != null && filter.mesh != null ? filter.mesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
        }
    }

    public sealed class LineRenderer : Renderer
    {
        readonly List<Vector3> m_Positions = new List<Vector3>();
        public bool useWorldSpace { get; set; } = true;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;

        public int positionCount
        {
            get { return m_Positions.Count; }
            set { while (m_Positions.Count < value) m_Positions.Add(Vector3.zero); if (m_Positions.Count > value) m_Positions.RemoveRange(value, m_Positions.Count - value); }
        }
        public void SetVertexCount(int count) { positionCount = count; }
        public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
        public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
    }

    public sealed class TrailRenderer : Renderer
    {
    }

    public enum ParticleSystemRenderMode { Billboard = 0, Stretch = 1, HorizontalBillboard = 2, VerticalBillboard = 3, Mesh = 4, None = 5 }

    public sealed class ParticleSystemRenderer : Renderer
    {
    }
}

namespace UnityEngine.Rendering
{
    public sealed class SortingGroup : Behaviour
    {
    }
}
