// Stand-in for ProCamera2D (Com.LuisPedroFonseca.ProCamera2D: ProCamera2D, BasePC2D, CameraTarget): holds the targets and
// settings set on it; MoveCameraInstantlyToPosition places the camera object; while enabled it follows its targets (their
// position with offsets, weighed by their influences) by the follow smoothness. ProCamera2D sat on the scene's main camera:
// it moves that camera (objects built blank may carry it apart from the camera).
using System.Collections.Generic;
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    [System.Serializable]
    public class CameraTarget
    {
        public Transform TargetTransform;
        public float TargetInfluenceH = 1f;
        public float TargetInfluenceV = 1f;
        public Vector2 TargetOffset;
    }

    public class ProCamera2D : MonoBehaviour
    {
        static ProCamera2D instance;
        public static ProCamera2D Instance { get { if (instance == null) instance = FindObjectOfType<ProCamera2D>(); return instance; } }

        public List<CameraTarget> CameraTargets = new List<CameraTarget>();
        public bool FollowHorizontal = true, FollowVertical = true;
        public float HorizontalFollowSmoothness = 0.15f, VerticalFollowSmoothness = 0.15f;
        public Vector2 OverallOffset;
        public bool IsMoving { get; private set; }

        /// <summary>The camera works (same as the component's enabled).</summary>
        public bool Enabled { get { return enabled; } set { enabled = value; } }

        void Awake() { if (instance == null) instance = this; }

        void LateUpdate()
        {
            float x = 0f, y = 0f, h = 0f, v = 0f;
            foreach (var t in CameraTargets)
            {
                if (t.TargetTransform == null) continue;
                x += (t.TargetTransform.position.x + t.TargetOffset.x) * t.TargetInfluenceH; h += t.TargetInfluenceH;
                y += (t.TargetTransform.position.y + t.TargetOffset.y) * t.TargetInfluenceV; v += t.TargetInfluenceV;
            }
            var cam = Camera.main.transform;
            var p = cam.position;
            IsMoving = false;
            if (FollowHorizontal && h > 0f) p.x = Mathf.Lerp(p.x, x / h + OverallOffset.x, Mathf.Clamp01(Time.deltaTime / Mathf.Max(HorizontalFollowSmoothness, 1e-4f)));
            if (FollowVertical && v > 0f) p.y = Mathf.Lerp(p.y, y / v + OverallOffset.y, Mathf.Clamp01(Time.deltaTime / Mathf.Max(VerticalFollowSmoothness, 1e-4f)));
            IsMoving = p != cam.position;
            cam.position = p;
        }
        public void RemoveCameraTarget(Transform targetTransform, float duration = 0f) => CameraTargets.RemoveAll(t => t.TargetTransform == targetTransform);

        public void MoveCameraInstantlyToPosition(Vector2 cameraPos)
        {
            var p = transform.position;
            transform.position = new Vector3(cameraPos.x, cameraPos.y, p.z);
        }
        public void Reset(bool centerOnTargets = true, bool resetSize = true, bool resetExtensions = true) { }
    }

    public abstract class BasePC2D : MonoBehaviour
    {
        ProCamera2D pc;
        public ProCamera2D ProCamera2D
        {
            get { if (pc == null) { pc = GetComponent<ProCamera2D>(); if (pc == null) pc = Com.LuisPedroFonseca.ProCamera2D.ProCamera2D.Instance; } return pc; }
            set { pc = value; }
        }
    }
}
