/*
 * Base for a paged scroll view that moves the content RectTransform so one child page lines up
 * with this object's position. Initialize collects the content's children as pages and wires drag
 * streams from ObservableCustomPointerTrigger. While dragging, subclasses move the content through
 * Scroll; a drag that ends without a flick starts a coroutine that snaps to the page inside the
 * view. scrollEnumerator holds the current snap coroutine, so a new drag, ScrollForward or
 * ScrollBack can stop it before starting another. CurrentPage is updated when a snap starts, not
 * when it ends.
 */
using System;
using Selririx.Pocoran.Triggers;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace Selririx.Pocoran.Controllers
{
    public abstract class ScrollContentParentControllerBase : Selririx.Framework.UIMonoBehaviour
    {
        public RectTransform content;
        public float decelerationRate;
        public float scrollSpeed;
        public float flickSpeed;

        /// <summary>
        /// Filled by LoadContents from the direct children of content in sibling order; an index in
        /// this list is a page number.
        /// </summary>
        public List<RectTransform> scrollContentControllers;

        /// <summary>
        /// OnBeginDrag時のObservableを取得する
        /// </summary>
        public System.IObservable<PointerEventData> OnBeginDragObservable { get; private set; }
        /// <summary>
        /// OnDrag時のObservableを取得する
        /// </summary>
        public System.IObservable<PointerEventData> OnDragObservable { get; private set; }
        /// <summary>
        /// OnDragEnd時のObservableを取得する
        /// </summary>
        public System.IObservable<PointerEventData> OnEndDragObservable { get; private set; }
        /// <summary>
        /// フリック時のObservableを取得する
        /// </summary>
        public System.IObservable<Vector2> OnFlickObservable { get; private set; }
        /// <summary>
        /// フリックが無い時のObservableを取得する
        /// </summary>
        public System.IObservable<Vector2> OnEndDragNonFlickObservable { get; private set; }

        /// <summary>
        /// 現在位置を取得する
        /// </summary>
        public int CurrentPage { get; private set; }

        /// <summary>
        /// StopCoroutine is given this same instance, so it must be reassigned together with each
        /// StartCoroutine.
        /// </summary>
        protected IEnumerator scrollEnumerator;

        /// <summary>
        /// Implemented by subclasses to move the content by a drag delta; called only for drags
        /// whose position is inside the view.
        /// </summary>
        public abstract void Scroll(Vector2 delta);

        /// <summary>
        /// ScrollRectの初期化処理
        /// </summary>
        /// <param name="initPage">初期ページ</param>
        public virtual void Initialize(int initPage)
        {
            // Pages must be loaded before CurrentPage is used; the enumerator created here is not
            // started and only gives the first StopCoroutine a target.
            LoadContents();
            this.CurrentPage = initPage;
            scrollEnumerator = this.ScrollCoroutine(this.CurrentPage);

            var customPointerTrigger = base.GetOrAddComponent<ObservableCustomPointerTrigger>(gameObject);
            this.OnDragObservable = customPointerTrigger.OnDragEventAsObservable();
            this.OnBeginDragObservable = customPointerTrigger.OnBeginDragEventAsObservable();
            this.OnEndDragObservable = customPointerTrigger.OnEndDragEventAsObservable();
            this.OnFlickObservable = customPointerTrigger.OnFlickEventAsObservable();
            this.OnEndDragNonFlickObservable = customPointerTrigger.OnEndDragNonFlickAsObservable();

            this.OnBeginDragObservable
                .Subscribe(_ => StopCoroutine(scrollEnumerator));

            // Drag deltas whose position falls outside this view's rectangle are dropped, so
            // dragging outside the view stops moving the content.
            this.OnDragObservable
                .Where(eventData => this.ContainsScrollRect(eventData.position))
                .Subscribe(eventData => this.Scroll(eventData.delta));

            this.OnEndDragNonFlickObservable
                .Subscribe(_ =>
                {
                    // Snaps to the first page whose position lies inside the view, or stays on
                    // CurrentPage when none does.
                    scrollEnumerator = this.ScrollCoroutine(this.GetPageInRect());
                    StartCoroutine(scrollEnumerator);
                });

            // Applies the initial page on each of the first two Update frames instead of here,
            // since SetCurrentPage reads the children's current world positions.
            this.UpdateAsObservable().Take(2)
                .Subscribe(_ => this.SetCurrentPage(this.CurrentPage));
        }

        /// <summary>
        /// 引数ScrollViewの範囲内にあるかを返す
        /// </summary>
        public bool ContainsScrollRect(Vector2 targetPosition)
        {
            // Builds the view's rectangle from its local min and max corners transformed to world
            // space, so only those two points define it.
            var scrollMin = this.transform.TransformPoint(this.transform.rect.min);
            var scrollMax = this.transform.TransformPoint(this.transform.rect.max);
            var scrollRectSize = new Vector2(scrollMax.x - scrollMin.x, scrollMax.y - scrollMin.y);
            return new Rect((Vector2)scrollMin, scrollRectSize).Contains(targetPosition);
        }

        /// <summary>
        /// 範囲内にあるページを取得する
        /// </summary>
        public int GetPageInRect()
        {
            // Checks pages in list order, so when several are inside the view the lowest index
            // wins.
            foreach (var i in Enumerable.Range(0, this.scrollContentControllers.Count))
            {
                if (ContainsScrollRect(this.scrollContentControllers[i].transform.position))
                    return i;
            }
            return this.CurrentPage;
        }

        /// <summary>
        /// 位置を変更するコルーチン
        /// </summary>
        public virtual IEnumerator ScrollCoroutine(int page)
        {
            // Clamps page to 0..Count-1, so -1 becomes 0, and 7 with 5 pages becomes 4; with no
            // pages the index becomes -1 and the list lookup below throws.
            page = page >= 0 ? page : 0;
            page = page < scrollContentControllers.Count ? page : scrollContentControllers.Count - 1;
            this.CurrentPage = page;

            // Each frame moves content by offset × deltaTime × scrollSpeed, so the step shrinks as
            // the page nears; with scrollSpeed 5 at 60 fps, each frame covers about 1/12 of the
            // remaining offset. Once the offset is below 0.01, the remainder is added in one step.
            var movileVector = this.transform.position - scrollContentControllers[page].transform.position;

            while (movileVector.magnitude > 0.01f)
            {
                content.transform.position += Time.deltaTime * movileVector * this.scrollSpeed;
                movileVector = this.transform.position - scrollContentControllers[page].transform.position;
                Debug.Log("coroutine");
                yield return null;
            }
            content.transform.position += movileVector;
        }

        /// <summary>
        /// ページを進める
        /// </summary>
        public virtual void ScrollForward()
        {
            // Stops any snap in progress before starting one to the next page; the target is
            // clamped, so on the last page it re-snaps in place.
            StopCoroutine(this.scrollEnumerator);
            this.scrollEnumerator = this.ScrollCoroutine(this.CurrentPage + 1);
            StartCoroutine(this.scrollEnumerator);
        }

        /// <summary>
        /// ページを戻す
        /// </summary>
        public virtual void ScrollBack()
        {
            // Mirrors ScrollForward toward the previous page; on page 0 the clamp keeps the target
            // at 0.
            StopCoroutine(this.scrollEnumerator);

            this.scrollEnumerator = this.ScrollCoroutine(this.CurrentPage - 1);
            StartCoroutine(this.scrollEnumerator);
        }

        /// <summary>
        /// ページを変更する
        /// </summary>
        public virtual void SetCurrentPage(int page)
        {
            page = page >= 0 ? page : 0;
            page = page < scrollContentControllers.Count ? page : scrollContentControllers.Count - 1;
            CurrentPage = page;
            if (this.scrollContentControllers.Count > page)
            {
                // Moves content in one step by the offset that puts the page's position on the
                // view's position, where ScrollCoroutine eases there over frames.
                content.position += this.transform.position - scrollContentControllers[page].transform.position;
            }
        }

        /// <summary>
        /// contentに含まれているコントローラを読み込む
        /// </summary>
        public virtual void LoadContents()
        {
            this.scrollContentControllers = new List<RectTransform>();
            // Only direct children become pages; GetOrAddComponent returns each child's
            // RectTransform, adding one if the child lacks it.
            foreach (var content in this.content.transform)
            {
                var scrollContentController = base.GetOrAddComponent<RectTransform>(((Transform)content).gameObject);
                this.scrollContentControllers.Add(scrollContentController);
            }
        }
    }
}
