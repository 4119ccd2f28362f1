/*
 * A Button whose raycast hits only a box around its transform's position, with raycastSize as the
 * box's half-width and half-height.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{

    public class CSButton : Button, ICanvasRaycastFilter
    {
        [SerializeField]
        internal Vector2 raycastSize;
        [SerializeField]
        private bool worldSpace;

        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            if (!interactable) return false;

            // In world space the event camera converts the screen point, so both sides of the
            // comparison are in world units.
            if (worldSpace)
            {
                sp = eventCamera.ScreenToWorldPoint(sp);
            }

            var pos = transform.position;
            float sizeX = Mathf.Abs(sp.x - pos.x);
            float sizeY = Mathf.Abs(sp.y - pos.y);
            // Example: with size (10, 5), a pointer 8 across and 3 up from the centre hits, while
            // one 11 across misses.
            return raycastSize.x >= sizeX && raycastSize.y >= sizeY;
        }
    }

}
