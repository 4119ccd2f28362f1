/*
 * Shows a floating player name. Create instantiates the prefab and parents it to the given
 * RectTransform, or else to the first world-space Canvas found. It then sets the name, colors the
 * text by friend status and records the shadow color. LateUpdate keeps the label at a followed
 * transform, and ShowName and HideName toggle visibility through text color instead of
 * deactivating the object.
 */
using Selririx.Framework;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
    public class WorldPlayerNameController : UIMonoBehaviour
    {
        public Color normalColor;
        public Color friendColor;
        public Text  txtNormal;
        public Text  txtShadow;

        /// <summary>
        /// Captured in Create so ShowName can restore the prefab's shadow color after HideName
        /// cleared it.
        /// </summary>
        private Color defaultTxtShadowColor;

        private bool isFriend;

		private Transform synchroTransform;

        public static WorldPlayerNameController Create(WorldPlayerNameController prefab, string name, bool isFriend, Transform synchroTransform = null, RectTransform parent = null)
        {
            var controller = Instantiate(prefab);
            if (parent == null)
            {
                // Scans every Canvas in the scene; if none is world-space, the label stays
                // unparented.
                Canvas[]  canvas      = FindObjectsOfType(typeof (Canvas)) as Canvas[];
                Canvas    canvasWorld = null;
                for (int q = 0; q < canvas.Length; q++)
                {
                    if (canvas[q].renderMode == RenderMode.WorldSpace)
                    {
                        canvasWorld = canvas[q];
                        break;
                    }
                }

                if (canvasWorld != null)
                {
                    controller.transform.SetParent(canvasWorld.transform);
                }
            }
            else
            {
                controller.transform.SetParent(parent);
				// Only the explicit-parent branch has its layer checked against the parent.
				CommonWorldSpaceCamera.CheckParentLayer(controller.transform);
            }

	        // Reset after parenting, since SetParent keeps world scale and would otherwise distort
	        // the local scale.
	        controller.transform.localScale = Vector3.one;

			if (synchroTransform != null)
			{
				controller.SetSynchroTransform(synchroTransform);
			}
            controller.SetName(name);
            controller.isFriend      = isFriend;
            controller.txtNormal.color = isFriend ? controller.friendColor : controller.normalColor;
            controller.defaultTxtShadowColor =  controller.txtShadow.color;
            return controller;
        }

		void LateUpdate()
		{
			// LateUpdate runs after Update, so the label follows the target's final position for
			// the frame.
			if (synchroTransform != null && this.transform.position != this.synchroTransform.position)
			{
				this.transform.position = this.synchroTransform.position;
			}
		}

		public void SetName(string name)
        {
            txtNormal.text = name;
            txtShadow.text = name;
        }

		public void SetSynchroTransform(Transform synchroTransform)
		{
			this.synchroTransform = synchroTransform;
		}

        public void ShowName()
        {
            txtNormal.color = isFriend ? friendColor : normalColor;
            txtShadow.color = defaultTxtShadowColor;
        }

        public void HideName()
        {
            // Clear color hides the text while it keeps its content and layout, so ShowName can
            // bring it back.
            txtNormal.color = Color.clear;
            txtShadow.color = Color.clear;
        }

        public void Destroy()
        {
            // Destroys the whole GameObject, not only this component.
            Destroy(gameObject);
        }
    }
}
