/*
 * Each frame, in edit mode as well, resizes this rect on the enabled axes to fit its widest or
 * tallest direct child plus offset on both sides.
 */
using UnityEngine;
using Selririx.Framework;

namespace Selririx.Pocoran.Controller
{
    [ExecuteInEditMode]
    public class ContainerSizeFitter : UIMonoBehaviour
    {
        /// <summary>
        /// 伸びる方向 adaitem が縦に並んでいたら true
        /// </summary>
        public bool vertical = false;

        /// <summary>
        /// 伸びる方向 adaitem が右から並んでいたら true
        /// </summary>
        public bool horizontal = false;

        /// <summary>
        /// 大きさのズレ
        /// </summary>
        public Vector2 offset = Vector2.zero;

        public void Resize() {
            if (!vertical && !horizontal) {
                return;
            }

            Vector2 size = transform.sizeDelta;
            if (horizontal) size.x = 0;
            // Enabled axes restart from 0, so the result follows the largest child only; for
            // example, widths 100 and 140 with offset.x 10 give 160. Disabled axes keep their
            // size.
            if (vertical) size.y = 0;

            foreach (RectTransform child_t in transform) {
                Vector2 child_size = child_t.sizeDelta;
                if (horizontal) size.x = Mathf.Max (child_size.x + offset.x * 2, size.x);
                if (vertical) size.y = Mathf.Max (child_size.y + offset.y * 2, size.y);
            }

            transform.sizeDelta = size;
        }

        void Update() {
            Resize ();
        }

    }
}
