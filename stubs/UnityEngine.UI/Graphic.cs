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
        public virtual Texture mainTexture { get { return null; } }

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        public Canvas canvas
        {
            get
            {
                foreach (var c in GetComponentsInParent<Canvas>()) if (c.isActiveAndEnabled) return c;
                // A scene holds its UI under a canvas: one built blank without it stands under its root's.
                var root = transform.root.gameObject;
                return root.GetComponent<Canvas>() ?? root.AddComponent<Canvas>();
            }
        }

        public virtual void SetAllDirty() { }
        public virtual void SetNativeSize() { }

        [System.Obsolete("Use OnPopulateMesh(VertexHelper vh) instead.")]
        protected virtual void OnPopulateMesh(Mesh m) { }
    }

    public abstract class MaskableGraphic : Graphic
    {
        [SerializeField] bool m_Maskable = true;
    }

    // The mesh builder that Graphic.OnPopulateMesh fills: nothing is built or drawn.
    public class VertexHelper : System.IDisposable
    {
        public void Dispose() { }
    }
}
