/*
 * Shows a name label, loaded from the Path prefab, that follows a character's skeleton on a
 * world-space canvas. Create instantiates it, binds it to a ManekinController and parks it hidden
 * under that controller. Put shows it on the first world-space canvas found. Update copies the
 * skeleton's position each frame, and Collect empties the text and moves the label back under the
 * controller.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
    public class ManekinNameController : MonoBehaviour
    {
        public const string Path = "Prefabs/Common/ManekinName";

        /// <summary>
        /// SetName gives txtNormal one of these colors; txtShadow keeps its own.
        /// </summary>
        public Color normalColor, friendColor;
        public Text txtNormal, txtShadow;


        private ManekinController manekin;
        private Canvas worldCanvas;

        public static ManekinNameController Create(ManekinController controller)
        {
            ManekinNameController obj = Instantiate(Resources.Load<ManekinNameController>(Path));
            obj.manekin = controller;
            obj.Collect();
            return obj;
        }

        public void Put()
        {
            gameObject.SetActive(true);

            // Takes the first WorldSpace canvas that FindObjectsOfType returns. If there is none,
            // the label stays where it was but is still activated.
            Canvas[] canvases = FindObjectsOfType<Canvas>();
            foreach (Canvas canvas in canvases)
            {
                if (canvas.renderMode == RenderMode.WorldSpace)
                {
                    worldCanvas = canvas;
                    break;
                }
            }

            if (worldCanvas != null)
            {
                transform.SetParent(worldCanvas.transform);
                transform.localScale = Vector3.one;
            }
        }

        public void Update()
        {
            if (manekin != null && manekin.Manekin != null)
            {
                // Follows the skeleton, not the controller, because Put moves the skeleton under
                // another parent.
                transform.position = manekin.Manekin.transform.position;
            }
        }

        public void Hide()
        {
            SetName(string.Empty);
            this.gameObject.SetActive(false);
        }

        /// <summary>
        /// Needs manekin to be set already, which Create does before calling this.
        /// </summary>
        public void Collect()
        {
            worldCanvas = null;
            Hide();
            this.transform.parent = this.manekin.transform;
        }

        public void SetName(string name, bool isFriend)
        {
            SetName(name);
            // Only the main text is recolored; the shadow text gets the same name but keeps its
            // color.
            this.txtNormal.color = isFriend ? friendColor : normalColor;
        }

        private void SetName(string name)
        {
            this.txtNormal.text = name;
            this.txtShadow.text = name;
        }
    }
}
