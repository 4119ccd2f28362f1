/*
 * Shows a paged grid of donation items, and the player picks one by dragging it onto a drop area.
 * Init removes entries with no quantity and shows an empty message when nothing is left. Otherwise
 * it computes the page count and fills the buttons. Arrow buttons and horizontal flicks call
 * Slide, which wraps the page index and tweens the container out. OnCompleteSlide then refills the
 * buttons and tweens the container back in. A drop records the item and closes through Destroy,
 * which hands the selection (null if none) to the close callback. Tapping the cover also closes
 * through Destroy.
 */
using DG.Tweening;
using Selririx.Framework;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Triggers;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Controllers
{
    public class DonatePopup : UIMonoBehaviour
    {
        /// <summary>
        /// A flick pages only when the absolute horizontal velocity exceeds this value; slower
        /// flicks are ignored.
        /// </summary>
        const float FLICK_THRESHOLD_VELOCITY = 100;
        /// <summary>
        /// This value is used only for the page count. SetItems pages by donatePopupButtons.Count,
        /// so the paging lines up when the list holds this many buttons.
        /// </summary>
        readonly static int MAX_BUTTON_COUNT = 8;
        readonly static float ANIMATION_DURATION = 0.2f;

        public List<DonatePopupButton> donatePopupButtons = new List<DonatePopupButton>();
        public RectTransform itemContainer = null;
        public UIImageButton left = null;
        public UIImageButton right = null;
        public ArrowObjectController arrowItem = null;
        public GameObject bgPanel = null;
        public DropArea dropArea = null;
        public Text emptyMessageText = null;
        public GameObject gridContainer = null;
        public Text subText = null;

        List<DonationItem> donationItems;
        int currentPage;
        int totalPageCount;
        bool isContainerMoving = false;
        Action<DonationItem> onClosedAction;
        bool showItemArrow = false;
        DonationItem selected = null;

        public void Init(List<DonationItem> donationItems, Action<DonationItem> onClosedAction)
        {
            this.donationItems = donationItems;
            this.onClosedAction = onClosedAction;
            this.selected = null;

            PopupCover.Instance.onCoverTapAction = this.Destroy;

            // RemoveAll edits the list the caller passed in, not a copy, so zero and negative
            // quantities are removed from the caller's list as well.
            donationItems.RemoveAll(obj => obj.quantity <= 0);

            if(donationItems.Count <= 0) {
                gridContainer.gameObject.SetActive(false);
                left.gameObject.SetActive(false);
                right.gameObject.SetActive(false);
                subText.gameObject.SetActive(false);
                emptyMessageText.gameObject.SetActive(true);
            } else {
                SetFlickTrigger(bgPanel);

                // This is ceiling division. For example, 17 items give 16 / 8 + 1 = 3 pages, and 8
                // items give 7 / 8 + 1 = 1 page.
                totalPageCount = (donationItems.Count - 1) / MAX_BUTTON_COUNT + 1;
                SetItems(donationItems);

                right.btn.OnClickAsObservable().Where(_ => !isContainerMoving).Subscribe(_ => {
                    Slide(right: true);
                }).AddTo(right);
                left.btn.OnClickAsObservable().Where(_ => !isContainerMoving).Subscribe(_ => {
                    Slide(right: false); 
                }).AddTo(left);

                // Arrows and flick paging are enabled only when there is more than one page;
                // OnFlick checks this same flag.
                this.showItemArrow = totalPageCount > 1;
                this.arrowItem.Init(()=> showItemArrow, ()=> showItemArrow, ()=> showItemArrow, 0.1f);
                this.arrowItem.container.SetActive(showItemArrow);
            }
        }

        void SetItems(List<DonationItem> donationItems)
        {
            // With 8 buttons and 11 items, page 1 covers indices 8 to 15. Since maxIndex is 11,
            // buttons 0 to 2 show items 8 to 10 and buttons 3 to 7 show blanks.
            var startIndex = donatePopupButtons.Count * currentPage;
            var endIndex = donatePopupButtons.Count * (currentPage + 1);
            var maxIndex = Mathf.Min(endIndex, donationItems.Count);

            var buttonIndex = 0;
            for (int i = startIndex; i < endIndex; i++)
            {
                DonatePopupButton button = donatePopupButtons[buttonIndex];
                if (i < maxIndex)
                {
                    button.Init(donationItems[i]);

                    // ドラッグオブジェクトにドロップエリアの枠を渡す
                    DragObject dragObject = button.donateButton.GetComponent<DragObject>();
                    dragObject.container = dropArea.GetComponent<RectTransform>();
                    SetFlickTrigger(button.donateButton);
                }
                else
                {
                    button.InitNonButton();
                }
                buttonIndex++;
            }

            // The dropped object's parent DonatePopupButton supplies the item, which becomes the
            // selection before the popup closes.
            dropArea.SetAction((obj) =>
            {
                DonatePopupButton button = obj.gameObject.GetComponentInParent<DonatePopupButton>();

                selected = button.donationItem;
                Destroy();
            });
        }

        /// <summary>
        /// Going right advances the page and tweens the container to x = -1080, while going left
        /// tweens it to +1080. isContainerMoving stays set until the outgoing tween completes.
        /// </summary>
        void Slide(bool right)
        {
            isContainerMoving = true;

            float x = 0;
            if (right)
            {
                currentPage++;
                x = -1080;
            }
            else
            {
                currentPage--;
                x = 1080;
            }

            // 範囲チェック
            if (currentPage < 0)
            {
                currentPage = totalPageCount - 1;
            }
            else if (currentPage >= totalPageCount)
            {
                currentPage = 0;
            }

            var pos = itemContainer.anchoredPosition;
            pos.x = x;

            // Buttons are refilled only after the outgoing tween finishes, so the old page stays
            // visible while it moves away.
            itemContainer.DOAnchorPos(pos, ANIMATION_DURATION).OnComplete(OnCompleteSlide);
        }

        void OnCompleteSlide()
        {
            this.SetItems(donationItems);

            // 移動して表示し戻す
            Vector3 pos = itemContainer.transform.localPosition;
            // The container jumps to the mirrored side (from -1080 to +1080, for example) and then
            // tweens back to x = 0. As a result, the new page enters from the side opposite to
            // where the old one left.
            pos.x = -pos.x;
            itemContainer.transform.localPosition = pos;
            itemContainer.DOAnchorPos(new Vector2(0, itemContainer.anchoredPosition.y), ANIMATION_DURATION);

            // The flag is cleared as the incoming tween starts, not when it ends.
            isContainerMoving = false;
        }

        void SetFlickTrigger(GameObject go)
        {
            var trigger = GetOrAddComponent<ObservableCustomPointerTrigger>(go);
            trigger.OnFlickEventAsObservable().Subscribe(OnFlick).AddTo(gameObject);
        }

        void OnFlick(Vector2 velocity)
        {
            // Flicks are ignored when there is a single page or while a slide is in its outgoing
            // half.
            if (!this.showItemArrow || isContainerMoving)
            {
                return;
            }

            if (Mathf.Abs(velocity.x) > FLICK_THRESHOLD_VELOCITY)
            {
                // A leftward flick (negative x) advances the page, the same as the right arrow.
                if (velocity.x < 0)
                {
                    Slide(right: true);
                }
                else
                {
                    Slide(right: false);
                }
            }
        }

        void Destroy()
        {
            // selected is set only by the drop handler, so closing by a cover tap passes null.
            this.onClosedAction(selected);

            Destroy(this.gameObject);
        }
    }
}
