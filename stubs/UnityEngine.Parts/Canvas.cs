// Stand-in for the Unity engine (UnityEngine.Canvas, RenderMode, CanvasGroup, CanvasRenderer, ICanvasRaycastFilter):
// hold what is set on them. A root canvas that is not in world space keeps its rect the size of the screen, centred on
// it (scaled by scaleFactor), as Unity drives it; nothing is drawn.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public interface ICanvasRaycastFilter { bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera); }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public delegate void WillRenderCanvases();
        /// <summary>
        /// willRenderCanvases is never raised in this stub. Unity raises it before canvases are
        /// rendered.
        /// </summary>
        public static event WillRenderCanvases willRenderCanvases;

        RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        /// <summary>
        /// Nothing sets m_ScaleFactor, so it stays 1 and Drive's scaling changes nothing. In Unity
        /// scaleFactor can be set, as CanvasScaler does.
        /// </summary>
        float m_ScaleFactor = 1f;

        public RenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; Drive(); } }
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }

        public bool isRootCanvas
        {
            get
            {
                Canvas c;
                for (var t = transform != null ? transform.parent : null; t != null; t = t.parent)
                    if (t.TryGetComponent(out c)) return false;
                return true;
            }
        }

        void Drive()
        {
            var rt = transform as RectTransform;
            if (rt == null || m_RenderMode == RenderMode.WorldSpace || !isRootCanvas) return;
            float w = Screen.width, h = Screen.height;
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.zero; rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(w / m_ScaleFactor, h / m_ScaleFactor);
            rt.localScale = new Vector3(m_ScaleFactor, m_ScaleFactor, m_ScaleFactor);
            rt.localRotation = Quaternion.identity;
            if (m_RenderMode == RenderMode.ScreenSpaceCamera && worldCamera != null)
            {
                var cam = worldCamera;
                // the canvas stands planeDistance in front of its camera, filling its view
                float viewH = cam.orthographic ? cam.orthographicSize * 2f : 2f * planeDistance * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
                float s = viewH / Mathf.Max(1f, h / m_ScaleFactor);
                rt.localScale = new Vector3(s, s, s);
                rt.position = cam.transform.position + cam.transform.forward * planeDistance;
                rt.rotation = cam.transform.rotation;
            }
            else rt.position = new Vector3(w * 0.5f, h * 0.5f, 0f);
        }

        void Awake() { Drive(); }
        void OnEnable() { Drive(); }
        void LateUpdate() { Drive(); }
        void OnTransformParentChanged() { Drive(); }
    }

    public sealed class CanvasGroup : Behaviour, ICanvasRaycastFilter
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) { return blocksRaycasts; }
    }

    public static class RectTransformUtility
    {
        // The ray from the camera through a screen point (without a camera: straight into the screen at that point).
        public static Ray ScreenPointToRay(Camera cam, Vector2 screenPos)
        {
            if (cam != null) return cam.ScreenPointToRay(screenPos);
            return new Ray(new Vector3(screenPos.x, screenPos.y, -100f), Vector3.forward);
        }

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector2.zero;
            if (rect == null) return false;
            var ray = ScreenPointToRay(cam, screenPoint);
            Vector3 normal = rect.rotation * Vector3.back;
            float denom = Vector3.Dot(ray.direction, normal);
            if (Mathf.Abs(denom) < 1e-6f) return false;
            float dist = Vector3.Dot(rect.position - ray.origin, normal) / denom;
            if (dist < 0f && cam != null) return false;
            worldPoint = ray.origin + ray.direction * dist;
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 world;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out world)) return false;
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
            return cam.WorldToScreenPoint(worldPoint);
        }

    }
}
