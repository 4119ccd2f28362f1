/*
 * A render camera that each frame copies the local position and orthographic size of an assigned
 * camera. A static helper moves an object and all its descendants onto layer 13 when the object's
 * parent is on that layer and the object is not.
 */
using UnityEngine;

namespace Selririx.Pocoran.Controller
{
    public class CommonWorldSpaceCamera : MonoBehaviour
    {

        private static int layerNum = 13;
        public static int LAYER_NUM {
            get {
                return CommonWorldSpaceCamera.layerNum;
            }
        }

        //! Main-Camera
        public Camera SyncCamera;

        //! Render-Camera
        private Camera cameraSelf;

        void Awake() {
            this.cameraSelf = this.GetComponent<Camera> ();
        }

        void Update() {
            if (this.SyncCamera != null) {
                // Only local position and size are copied, so the cameras line up when they share
                // a parent space; rotation is not copied.
                this.cameraSelf.transform.localPosition = this.SyncCamera.transform.localPosition;
                this.cameraSelf.orthographicSize = this.SyncCamera.orthographicSize;
            }
        }

        /// <summary>
        /// Needs a parent. Returns true only when it relabelled the subtree.
        /// </summary>
        public static bool CheckParentLayer(Transform trans) {
            int parentLayer = trans.parent.gameObject.layer;
            if (trans.gameObject.layer != parentLayer) {
                if (parentLayer == CommonWorldSpaceCamera.LAYER_NUM) {
                    ChangeLayer (trans, CommonWorldSpaceCamera.LAYER_NUM);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Recurses through every descendant, depth first.
        /// </summary>
        private static void ChangeLayer(Transform trans, int layer) {
            trans.gameObject.layer = layer;
            for (int i = 0; i < trans.childCount; ++i) {
                ChangeLayer (trans.GetChild (i), layer);
            }
        }
    }
}
