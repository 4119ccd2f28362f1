/*
 * Pages a horizontal ScrollRect one outfit at a time, with showCount forced to 1. Page i sits at
 * normalized position i times oneItemScrollWidth. On pointer up, the drag's velocity or distance
 * picks the neighbouring page, and BeginSnap sets the target. Update then eases toward the target
 * until EndSnap places it exactly and fires OnScrollObservable. Pressing again cancels a running
 * snap. OnMove fills each cell from coordinateModels, hides cells with no model and enlarges only
 * the cell at Index.
 */
using Selririx.Pocoran.Model;
using System;
using System.Collections.Generic;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Selririx.Pocoran.Controller.Coordinate.Popup
{
    public class MiniCoordinateAlbumPopupScroller
        : MinimumScroll<MiniCoordinateAlbumPopupCell>
    {
        [SerializeField]
        private float timeScale = 1.0f;
        [SerializeField]
        private float pageTimeScale = 1.0f;

        private float currentTimeScale = 0f;
        private float snapStartTime;
        private bool isMouseDown;
        private UnityEngine.UI.ScrollRect scroller;
        private float targetPosition;

        public bool IsSnapping { get; private set; }

        private List<CoordinateModel> coordinateModels = new List<CoordinateModel>();
        private System.Action<long> onLikeAction;
        private int mouseDownIndex = -1;
        /// <summary>
        /// Normalized distance between neighbouring pages: with 5 outfits it is 1/4 = 0.25.
        /// </summary>
        public float oneItemScrollWidth;

        private bool isReady = false;
        public override bool IsReady
        {
            // The scroller only counts as ready after SetCoordinateModels has run; Update does
            // nothing before then.
            get { return isReady && base.IsReady; }
        }

        public readonly Subject<MiniCoordinateAlbumPopupScroller> OnScrollObservable = new Subject<MiniCoordinateAlbumPopupScroller>();

        // Override
        protected override Direction ScrollDirection
        {
            get { return Direction.Horizontal; }
        }

        void Start()
        {
            scroller = Scroll;

            // Dragging needs at least two items; a press stops any snap in progress and remembers
            // the page it started from.
            scroller.OnPointerDownAsObservable()
                .Where(_ => ItemCount > 1)
                .Subscribe(_ =>
                {
                    CancelSnap();
                    mouseDownIndex = Index;
                });

            scroller.OnPointerUpAsObservable()
                .Where(_ => ItemCount > 1)
                .Subscribe(_ =>
                {
                    Debug.Log("OnEndDragAsObservable velocity:" + scroller.velocity);
                    var direction = 0;
                    // A fast release, above 100 in magnitude, pages by direction: a negative x
                    // velocity moves to the next page and a positive one to the previous page.
                    if (100f < Mathf.Abs(scroller.velocity.x)) {
                        if (scroller.velocity.x <= 0) {
                            direction = 1;
                        } else {
                            direction = -1;
                        }
                    } else {
                        var p = scroller.horizontalNormalizedPosition;
                        // A slow release pages only if the drag passed a fifth of a page. With 5
                        // items and mouseDownIndex 2 the bounds are 0.45 and 0.55, so a release at
                        // 0.43 snaps to page 1.
                        var LowerBound = oneItemScrollWidth * mouseDownIndex - oneItemScrollWidth / 5.0f;
                        var UpperBound = oneItemScrollWidth * mouseDownIndex + oneItemScrollWidth / 5.0f;
                        if (p <= LowerBound) {
                            direction = -1;
                        } else if (UpperBound <= p) {
                            direction = 1;
                        }
                    }
                    // The ScrollRect's own inertia is stopped so it does not fight the snap
                    // animation.
                    scroller.StopMovement();
                    isMouseDown = false;
                    BeginSnap(mouseDownIndex + direction, timeScale);
                });

            Refresh();
        }

        public void SetCoordinateModels(List<CoordinateModel> coordinateModels, System.Action<long> onLikeAction)
        {
            // One or zero items would divide by zero, so the spacing is 0 and every target becomes
            // position 0.
            if(coordinateModels.Count <= 1) {
                oneItemScrollWidth = 0;
            }else {
                oneItemScrollWidth = 1f / (coordinateModels.Count - 1);
            }
            this.onLikeAction = onLikeAction;
            this.coordinateModels = coordinateModels;
            showCount = 1;
            isReady = true;
            // isReady and ItemCount are set before Refresh so the cells are built for the new
            // list.
            ItemCount = coordinateModels.Count;
            Index = 0;
            Refresh();
            // Jumps straight to the first page without animation. EndSnap also fires
            // OnScrollObservable so the arrows update.
            targetPosition = 0;
            EndSnap();
        }

        private void BeginSnap(int newIndex, float timeScale)
        {
            if (ItemCount == 0) {
                targetPosition = 0;
            } else {
                // Out-of-range pages are clamped: with 5 items, a request for page 5 becomes page
                // 4 and target 1.0.
                if (newIndex < 0) {
                    newIndex = 0;
                } else if (ItemCount <= newIndex) {
                    newIndex = ItemCount - 1;
                }
                targetPosition = oneItemScrollWidth * newIndex;
            }
            currentTimeScale = timeScale;
            // The start time is kept so Update can measure the elapsed time; the Time.fixedTime
            // clock is used both here and in Update.
            this.snapStartTime = Time.fixedTime;
            IsSnapping = true;
        }

        private void CancelSnap()
        {
            IsSnapping = false;
            OnScrollObservable.OnNext(this);
        }

        private void EndSnap()
        {
            // Lands exactly on the target so the 0.009 tolerance leaves no offset.
            scroller.horizontalNormalizedPosition = targetPosition;
            targetPosition = -1;
            IsSnapping = false;
            OnScrollObservable.OnNext(this);
        }

        void Update()
        {
            if (scroller == null || IsReady == false)
                return;

            if (isMouseDown == false && IsSnapping) {
                // The lerp factor is min(1, elapsed × currentTimeScale) passed through
                // easeOutQuint, measured from the current position each frame. With a time scale
                // of 1 the factor reaches 1 after one second, and the position then equals the
                // target.
                scroller.horizontalNormalizedPosition = Mathf.Lerp(scroller.horizontalNormalizedPosition, targetPosition,
                    Util.EasingUtil.easeOutQuint(Mathf.Min(1f, (Time.fixedTime - snapStartTime) * currentTimeScale), 0, 1, 1));
                // Within 0.009 of the target the snap finishes; that is under 4% of a page with 5
                // items.
                if (Mathf.Abs(scroller.horizontalNormalizedPosition - targetPosition) < 0.009f) {
                    EndSnap();
                }
            }
        }

        protected override void OnMove(MiniCoordinateAlbumPopupCell cell, int index)
        {
            // Indices outside the model list have no data, so their cells are hidden instead of
            // filled.
            if (0 <= index && index < coordinateModels.Count) {
                cell.SetCoordinateModel(coordinateModels[index], onLikeAction);
                cell.gameObject.SetActive(true);
                // Only the cell at the current Index is full size; the others shrink and dim
                // through the cell's SetActive.
                cell.SetActive(index == this.Index);
            } else {
                cell.gameObject.SetActive(false);
            }
        }

        protected override void OnCreateCell(MiniCoordinateAlbumPopupCell cell)
        {
        }

        protected override MiniCoordinateAlbumPopupCell CreateCell()
        {
            var cell = (MiniCoordinateAlbumPopupCell)Instantiate(cellPrefab, Vector3.one, Quaternion.identity);
            // Passing false keeps the prefab's local layout under the content transform.
            cell.transform.SetParent(scroller.content, false);
            return cell;
        }

        public void ShowNext()
        {
            // Paging with the buttons uses pageTimeScale, and BeginSnap clamps at the last page.
            BeginSnap(Index + 1, pageTimeScale);
        }

        public bool HasNext()
        {
            return Index + 1 < ItemCount;
        }

        public void ShowPrev()
        {
            BeginSnap(Index - 1, pageTimeScale);
        }

        public bool HasPrev()
        {
            return 0 < Index;
        }


        public void ClearAll()
        {
            Clear();
        }
        /// <summary>
        /// The scroller's cells are cleared when it is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            ClearAll();
        }
    }
}
