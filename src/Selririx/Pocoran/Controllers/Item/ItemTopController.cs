/*
 * Item top screen controller that holds the scroll pager and the category buttons. Init wraps its
 * three optional callbacks into a button action, a close action and a click condition, then
 * applies the action and condition to a new UIScrollButton.
 */
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Controllers.ItemTop;

using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controllers.Item {
    public class ItemTopController : MonoBehaviour {

        public UIPagerScrollController scrollPanel;


        public Button btnFashion;
        public Button btnInterior;
        public Button btnGarden;
        public Button btnFlower;
        public Button btnFood;

        public Button btnGardening;
        public Button btnAthletic;

        public Button btnFirstPresent;

        public void Init(Action onClickedAction,Action onPopupClosedAction, Func<bool> onClickedTerm) {

            var datas = new List<UIScrollButton.Data>();

            {
                var item = new UIScrollButton();

                // Calls onClickedAction only when it is non-null.
                Action<UIScrollButton> action = (UIScrollButton scrollBtn) => {
                    if (onClickedAction != null)
                        onClickedAction();
                };
                Action onClose = () => {
                    if (onPopupClosedAction != null)
                        onPopupClosedAction();
                };
                // A null onClickedTerm means clicks are always allowed; otherwise its result
                // decides.
                Func<bool> terms = () => {
                    return onClickedTerm == null || onClickedTerm();
                };

                var item1 = new UIScrollButton();
                item1.SetAction(action, terms);

            }
        }
    }
}
