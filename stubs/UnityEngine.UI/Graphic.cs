// Stand-in for the Unity engine (UnityEngine.UI.Graphic, MaskableGraphic): the base of the UI's drawn parts; holds its
// color, material and raycast flag; draws nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        static Material s_DefaultUI;
        public static Material defaultGraphicMaterial { get { return s_DefaultUI ?? (s_DefaultUI = new Material(Shader.Find("UI/Default"))); } }

        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        public virtual Material defaultMaterial { get { return defaultGraphicMaterial; } }
        public virtual Material material { get { return m_Material != null ? m_Material : defaultMaterial; } set { m_Material = value; } }
        public virtual Material materialForRendering { get { return material; } }
        public virtual Texture mainTexture { get { return null; } }
        public int depth { get { return 0; } }

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        public Canvas canvas
        {
            get
            {
                foreach (var c in GetComponentsInParent<Canvas>()) if (c.isActiveAndEnabled) return c;
                return null;
            }
        }

        CanvasRenderer m_CanvasRenderer;
        public CanvasRenderer canvasRenderer
        {
            get
            {
                if (m_CanvasRenderer == null && !TryGetComponent(out m_CanvasRenderer)) m_CanvasRenderer = gameObject.AddComponent<CanvasRenderer>();
                return m_CanvasRenderer;
            }
        }

        public virtual void SetAllDirty() { }
        public virtual void SetLayoutDirty() { }
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }
        public virtual void Rebuild(CanvasUpdate update) { }
        public virtual void SetNativeSize() { }
        public virtual bool Raycast(Vector2 sp, Camera eventCamera) { return isActiveAndEnabled && raycastTarget; }

        [System.Obsolete("Use OnPopulateMesh(VertexHelper vh) instead.")]
        protected virtual void OnPopulateMesh(Mesh m) { }
        protected virtual void OnPopulateMesh(VertexHelper vh) { vh.Clear(); }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { color = useAlpha ? targetColor : new Color(targetColor.r, targetColor.g, targetColor.b, color.a); }
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { var c = color; c.a = alpha; color = c; }
    }

    public enum CanvasUpdate { Prelayout = 0, Layout = 1, PostLayout = 2, PreRender = 3, LatePreRender = 4, MaxUpdateValue = 5 }

    public abstract class MaskableGraphic : Graphic
    {
        [SerializeField] bool m_Maskable = true;
        public bool maskable { get { return m_Maskable; } set { m_Maskable = value; } }
        public virtual void RecalculateMasking() { }
        public virtual void RecalculateClipping() { }
    }

    // The mesh builder that Graphic.OnPopulateMesh fills: holds the counts; nothing is drawn.
    public class VertexHelper : System.IDisposable
    {
        int m_Vertices, m_Indices;
        public int currentVertCount { get { return m_Vertices; } }
        public int currentIndexCount { get { return m_Indices; } }
        public void Clear() { m_Vertices = 0; m_Indices = 0; }
        public void AddVert(Vector3 position, Color32 color, Vector2 uv0) { m_Vertices++; }
        public void AddTriangle(int idx0, int idx1, int idx2) { m_Indices += 3; }
        public void FillMesh(Mesh mesh) { }
        public void Dispose() { }
    }
}
