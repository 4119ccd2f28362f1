/*
 * Keeps this object's size in step with a target RectTransform: when the target's sizeDelta
 * changes, each chosen axis becomes the target's size plus space.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using UniRx;

using Selririx.Framework;

namespace Selririx.Pocoran.Controllers.Common {
    public class LayoutSizeFitter : UIMonoBehaviour {
        public RectTransform target;

        public bool vertical;
        public bool horizontal;

        public int space;

        private void Awake() {
            target.ObserveEveryValueChanged(t => t.sizeDelta).Subscribe(a => {

                var size = transform.sizeDelta;

                // With vertical set, a target height of 200 and space 20 give a height of 220; an
                // axis that is not chosen keeps its value.
                if (vertical)
                    size.y = a.y + space;

                if (horizontal)
                    size.x = a.x + space;

                transform.sizeDelta = size;
            });
        }
    }
}
