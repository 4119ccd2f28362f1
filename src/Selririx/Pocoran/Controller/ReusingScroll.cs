/*
 * Virtualized scroll list: a fixed pool of cells cloned from a prototype is laid out on a content
 * area sized for every item. As the ScrollRect moves, cells leaving one end are recycled to the
 * other and refilled from the data list. Initialize clears old state, sizes the content and builds
 * the pool, and subscribes to scroll changes only when there are more items than cells. Subclasses
 * supply data through SetDataList or AddData and can override how a cell is filled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using UnityEngine.UI;
using Selririx.Framework;
using Selririx.Pocoran.Util;

namespace Selririx.Pocoran.Controller
{
	public class ReusingScroll<T> : UIMonoBehaviour
    {
        [SerializeField] protected ScrollRect scrollRect;
        [SerializeField] protected RectTransform itemPrototype;
        /// <summary>
        /// Size of the cell pool; the smaller of this and the item count is created.
        /// </summary>
        [SerializeField, Range(0, 30)] protected int instantiateCount;

        /// <summary>
        /// スクロールするアイテムの総数
        /// </summary>
        [SerializeField] protected int totalItemCount;

        protected List<T> itemDataList;
        /// <summary>
        /// Cells in on-screen order; recycling moves nodes between the first and last positions.
        /// </summary>
        protected LinkedList<ReusingScrollItem<T>> scrollItemList;
        /// <summary>
        /// Data index of the first cell in the pool; it drops below zero when scrolling back past
        /// the start, and such cells are hidden.
        /// </summary>
        protected int currentItemNo;
        /// <summary>
        /// Scroll offset at which the pool was last shifted; compared with AnchoredPosition to
        /// decide how many cells to recycle.
        /// </summary>
        protected float diffPreFramePosition;
        protected IDisposable reusingScrollDisposable = null;
        
        [SerializeField] protected ScrollDirection direction = ScrollDirection.Vertical;

        /// <summary>
        /// Size of one item along the scroll axis; -1 means it is derived from the prototype on
        /// first read.
        /// </summary>
        [SerializeField] private float itemScale = -1;

        /// <summary>
        /// Reads the prototype's height for vertical lists or its width for horizontal ones and
        /// caches it; stays -1 if there is no prototype.
        /// </summary>
        public float ItemScale
        {
            get
            {
                if (itemScale == -1)
                {
                    if (itemPrototype != null)
                    {
                        if (direction == ScrollDirection.Vertical)
                        {
                            itemScale = itemPrototype.sizeDelta.y;
                        }
                        else
                        {
                            itemScale = itemPrototype.sizeDelta.x;
                        }
                    }
                }

                return itemScale;
            }
        }

        /// <summary>
        /// Vertical content moves to positive y as the list scrolls down, so y is negated; in both
        /// directions, moving forward through items makes this value more negative.
        /// </summary>
        public float AnchoredPosition
        {
            get
            {
                if (direction == ScrollDirection.Vertical)
                {
                    var vector = scrollRect.content.anchoredPosition;
                    return -vector.y;
                }
                else
                {
                    return scrollRect.content.anchoredPosition.x;
                }
            }
        }

        /// <summary>
        /// Indices past the end of the data list, or a null list, leave the cell unfilled.
        /// </summary>
        protected virtual void OnEnableItem(int itemNo, ReusingScrollItem<T> item)
        {
            if (itemDataList != null && itemDataList.Count > itemNo)
            {
                item.OnItemEnable(itemDataList[itemNo]);
            }
        }

        public virtual void SetDataList(List<T> dataList)
        {
            itemDataList = dataList;
        }

        /// <summary>
        /// Only appends to the data; content size and cells change on the next Initialize.
        /// </summary>
        public virtual void AddData(T data)
        {
            itemDataList.Add(data);
        }

        /// <summary>
        /// Hides the prototype so only its clones show.
        /// </summary>
        protected virtual void Start()
        {
            itemPrototype.gameObject.SetActive(false);
        }

        /// <summary>
        /// Uses the list's Count as the item total.
        /// </summary>
        public virtual void Initialize(List<T> dataList)
        {
            this.SetDataList(dataList);
            Initialize(dataList.Count);
        }

        /// <summary>
        /// A null argument keeps the serialized totalItemCount.
        /// </summary>
        public virtual void Initialize(int? totalItemCount = null)
        {
            if (totalItemCount != null)
                this.totalItemCount = totalItemCount.Value;

            Clear();

            // スクロール範囲調整
            var contentSize = scrollRect.content.sizeDelta;
            // Example: 50 items of height 100 make the content 5000 tall.
            if (direction == ScrollDirection.Vertical)
            {
                contentSize.y = this.totalItemCount * ItemScale;
            }
            else
            {
                contentSize.x = this.totalItemCount * ItemScale;
            }

            scrollRect.content.sizeDelta = contentSize;

            scrollItemList = new LinkedList<ReusingScrollItem<T>>();

            // Cells are laid out end to end from the start: cell i sits at i*ItemScale along the
            // axis, with negative y for vertical lists.
            for (int i = 0; i < Math.Min(instantiateCount, this.totalItemCount); i++)
            {
                // ScrollViewItemCellの大本
                RectTransform instantiated = UnityEngine.Object.Instantiate(itemPrototype);

                // ScrollViewItemCell
                instantiated.gameObject.SetActive(true);
                instantiated.SetParent(scrollRect.content.gameObject.transform, false);

                instantiated.name = i.ToString();
                if (direction != ScrollDirection.Vertical)
                {
                    instantiated.anchoredPosition = new Vector2(ItemScale * i, 0);
                }
                else
                {
                    instantiated.anchoredPosition = new Vector2(0, -ItemScale * i);
                }


                // If the prototype lacks a ReusingScrollItem<T>, setup stops here and no scroll
                // subscription is made.
                var scrollItem = instantiated.GetComponent<ReusingScrollItem<T>>();
                if (scrollItem == null)
                {
                    Debug.LogError("list item prefab is not correct!");
                    return;
                }
                OnEnableItem(i, scrollItem);
                scrollItemList.AddLast(scrollItem);
            }

            // With no more items than cells, every item already has a cell, so nothing needs
            // recycling.
            if (instantiateCount < this.totalItemCount)
            {
                reusingScrollDisposable = scrollRect.OnValueChangedAsObservable().Subscribe(v =>
                {
					// Forward: once the view is two items past the last shift point, the first
					// cell moves to the end. Example with ItemScale 100, 10 cells and
					// currentItemNo 0: at -201 that cell moves to 1000 (item 10), the shift point
					// becomes -100 and currentItemNo 1. Looping catches up after fast scrolls.
					while (AnchoredPosition - diffPreFramePosition < -ItemScale * 2)
					{
						diffPreFramePosition -= ItemScale;

						var scrollItem = scrollItemList.First.Value;
						scrollItem.OnItemDisable();
						scrollItemList.RemoveFirst();
						scrollItemList.AddLast(scrollItem);
						var scrollItemTransform = scrollItem.transform;
						var position = ItemScale * instantiateCount + ItemScale * currentItemNo;
						if (direction != ScrollDirection.Vertical)
						{
							scrollItemTransform.anchoredPosition = new Vector2(position, scrollItemTransform.anchoredPosition.y);
						}
						else
						{
							scrollItemTransform.anchoredPosition = new Vector2(scrollItemTransform.anchoredPosition.x, -position);
						}

						// totalItemCount here is Initialize's int? parameter captured by the
						// lambda, so cells past the end are hidden only when a count was passed to
						// Initialize.
						int itemNo = currentItemNo + this.instantiateCount;
						// totalItemCountが指定されている場合はスクロール限界チェック
						if (totalItemCount != null && itemNo >= totalItemCount.Value)
						{
							scrollItemTransform.gameObject.SetActive(false);
						}
						else
						{
							scrollItemTransform.gameObject.SetActive(true);
							this.OnEnableItem(itemNo, scrollItem);
						}

						currentItemNo++;
					}

					// Backward: while the view is above the last shift point, the last cell moves
					// in front and takes index currentItemNo after the decrement. Example: shift
					// point -100, currentItemNo 1 and view -50 give shift point 0, with that cell
					// placed for item 0 at 0.
					while (AnchoredPosition - diffPreFramePosition > 0)
					{
						diffPreFramePosition += ItemScale;

						var scrollItem = scrollItemList.Last.Value;
						scrollItem.OnItemDisable();
						scrollItemList.RemoveLast();
						scrollItemList.AddFirst(scrollItem);
						currentItemNo--;

						var scrollItemTransform = scrollItem.transform;
						var position = ItemScale * currentItemNo;
						if (direction != ScrollDirection.Vertical)
						{
							scrollItemTransform.anchoredPosition = new Vector2(position, scrollItemTransform.anchoredPosition.y);
						}
						else
						{
							scrollItemTransform.anchoredPosition = new Vector2(scrollItemTransform.anchoredPosition.x, -position);
						}

						// Negative indices only occur when scrolling back past the start, so those
						// cells are hidden.
						if (currentItemNo < 0)
						{
							scrollItemTransform.gameObject.SetActive(false);
						}
						else
						{
							scrollItemTransform.gameObject.SetActive(true);
							this.OnEnableItem(currentItemNo, scrollItem);
						}
					}
                });
            }
        }

        /// <summary>
        /// Disposes the scroll subscription, resets both counters and destroys every pooled cell
        /// while leaving the prototype in place; before the first Initialize, the list is null and
        /// only the counters reset.
        /// </summary>
        public void Clear()
        {
            if (reusingScrollDisposable != null)
            {
                reusingScrollDisposable.Dispose();
            }

            currentItemNo = 0;
            diffPreFramePosition = 0;

            if (scrollItemList == null)
                return;

            while (scrollItemList.Count > 0)
            {
                var scrollItem = scrollItemList.Last.Value;
                scrollItemList.RemoveLast();

                Destroy(scrollItem.gameObject);
            }
        }

        [Serializable]
        public enum ScrollDirection
        {
            Horizontal,
            Vertical,
        }
    }
}
