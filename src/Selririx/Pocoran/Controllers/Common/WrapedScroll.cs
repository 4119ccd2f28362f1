/*
 * Recycles a fixed pool of child cells under a ScrollRect's content so a long, optionally looping
 * list scrolls with few objects. Position2Id and Id2Position convert between an anchored position
 * and a logical id through cellSize. Every updateTime seconds Refresh turns the content offset
 * into index, and UpdateItems moves cells outside the wanted id range into the gaps. If any cell
 * moved, ForceUpdate names each cell after its data index and hands it to the SetUpdateAction
 * callback. Awake also drives optional auto-scrolling and reports index changes through
 * onCenterChange.
 */
using UnityEngine.UI;
using System.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UniRx;
using UniRx.Triggers;
using Selririx.Pocoran.Utils;
using Debug = UnityEngine.Debug;
using Selririx.Framework;



namespace Selririx.Pocoran.Controllers.Common
    {
        [RequireComponent(typeof(ScrollRect))]
        public class WrapedScroll : UIMonoBehaviour
        {
            public enum  Direction
            {
                HORIZONTAL,
                VERTICAL,
                GRID_HORIZONTAL,
                GRID_VERTICAL
            }
            /// <summary>
            /// Auto-scrolling runs only while auto and loop are both set and autoScroll is above
            /// zero.
            /// </summary>
            public bool auto;
            /// <summary>
            /// Seconds to pause on each cell before auto-scrolling to the next; wait counts it down
            /// by Time.deltaTime.
            /// </summary>
            public float autoScroll;
            public Direction direction;
            private ScrollRect _scrollRect;
            public ScrollRect scrollRect
            {
                get
                {
                    if(this._scrollRect == null)
                    {
                        this._scrollRect = GetComponent<ScrollRect>();
                    }
                    return this._scrollRect;
                }
            }
        
            /// <summary>更新間隔</summary>
            public float updateTime = 0.1f;
            /// <summary>
            /// Binds data to a recycled cell: receives the wrapped data index and the cell's
            /// GameObject. SetUpdateAction replaces any earlier callback.
            /// </summary>
            private Action<int, GameObject> onUpdateIndex;


            void Awake ()
            {
                // Once the content has children, forces Unrestricted movement so the ScrollRect
                // does not clamp or spring the content back while cells sit outside its rect.
                this.UpdateAsObservable()
                    .Where(_ => scrollRect.content.childCount > 0 && scrollRect.movementType != ScrollRect.MovementType.Unrestricted)
                    .Subscribe(_ => {
                        scrollRect.movementType = ScrollRect.MovementType.Unrestricted;
                    }).AddTo(this);

                // updateTime is read once here, so changing it after Awake does not change the
                // period; Refresh runs only while content has children and maxCount is positive.
                Observable.Interval (TimeSpan.FromSeconds (this.updateTime))
                    .Where(_ => scrollRect.content.childCount > 0 && maxCount > 0)
                    .Subscribe(_ => Refresh()
                    ).AddTo(this);

                // wait and target are captured by the lambdas below and persist across frames;
                // wait starts from the autoScroll value seen in Awake.
                var wait = this.autoScroll;
                var target = Vector2.zero;
                
                this.UpdateAsObservable()
                    .Where(_ => this.loop && this.auto && this.autoScroll > 0.0f)
                    .Subscribe(_ => 
                    {
                        // A negative wait means a step is in progress and the content eases toward
                        // target.
                        if (wait < 0)
                        {
                            if (Vector2.Distance(scrollRect.content.anchoredPosition, target) > 1.0f)
                            {
                                // Covers 5.5 * deltaTime of the remaining gap each frame, about 9
                                // percent at 60 fps, until within one unit, then snaps.
                                scrollRect.content.anchoredPosition = Vector2.Lerp(scrollRect.content.anchoredPosition, target, 5.5f * Time.deltaTime);
                            }
                            else
                            {
                                scrollRect.content.anchoredPosition = target;
                                wait = this.autoScroll;
                                // Aims at the cell after index, negated to match how Refresh reads
                                // index from the negated content offset.
                                target = this.Id2Position(this.index + 1) * -1.0f;
                            }
                        }
                        else
                        {
                            // Counts the pause down; when it runs out, picks the next target so
                            // the following frame starts moving.
                            wait -= Time.deltaTime;
                            if (wait < 0)
                            {
                                target = this.Id2Position(this.index + 1) * -1.0f;
                            }
                        }
                    }).AddTo(this);
                // Any drag restarts the pause, which also halts a step in progress because wait
                // becomes positive again.
                this.scrollRect.OnDragAsObservable().Subscribe(_ =>
                {
                    wait = autoScroll;
                }).AddTo(this);

                // Reports GetIndex to onCenterChange on each frame where it differs from the
                // previous frame's value.
                this.UpdateAsObservable().
                Select(_=>GetIndex()).
                DistinctUntilChanged().
                Subscribe(ExecuteChangeIndexAction).AddTo(this.gameObject);
            }
            
            public void SetUpdateAction(Action<int, GameObject> updateItem)
            {
                this.onUpdateIndex = updateItem;
            }

            #region INDEX CALCULATE
            public delegate void OnCenterChange(int index);
            /// <summary>
            /// Pitch between neighbouring cells on each axis, used by both position conversions.
            /// </summary>
            public Vector2 cellSize;

            /// <summary>
            /// VERTICAL shows rowCount cells and HORIZONTAL shows columnCount; the grid modes show
            /// rowCount * columnCount and use one of them as the wrap width.
            /// </summary>
            public int rowCount;
            public int columnCount;

            /// <summary>
            /// Number of data items; ids map onto 0..maxCount-1, wrapping when loop is set.
            /// </summary>
            public int maxCount;

            public bool loop;
            /// <summary>
            /// Id at the content's current offset, set by Refresh or ForceUpdate; in loop mode it
            /// can be negative or at least maxCount.
            /// </summary>
            public int index;
            public OnCenterChange onCenterChange;

            /// <summary>
            /// 現在のIndexを取得
            /// </summary>
            public int GetIndex()
            {
                // Wraps index into 0..maxCount-1 in loop mode; with maxCount 5, index 7 gives 2,
                // -2 gives 3 and -5 gives 0. Without loop, or with maxCount 0, index comes back
                // unchanged.
                var index = this.index;
                if (this.loop && maxCount != 0)
                {
                    var mod = this.index % maxCount;
                    if (mod == 0 || this.index >= maxCount)
                    {
                        index = mod;
                    }
                    else if (this.index < 0)
                    {
                        index = maxCount + mod;
                    }
                }
                return index;
            }
            #endregion

            /// <summary>
            /// 更新
            /// </summary>
            public void Refresh()
            {
                // The content offset is negated because content moves opposite to scrolling, so
                // scrolling forward gives a growing index.
                this.index = Position2Id(this.scrollRect.content.anchoredPosition * -1f);
                this.UpdateItems(this.index);
            }

            /// <summary>
            /// 強制更新
            /// </summary>
            public void ForceUpdate()
            {
                // Rebinds every active cell: reports the raw index, wraps it as GetIndex does,
                // then derives each cell's data index from its id offset to index.
                this.index = Position2Id(this.scrollRect.content.anchoredPosition * -1f);
                this.ExecuteChangeIndexAction(this.index);
                
                var realIndex = this.index;
                // Loop mode needs maxCount above zero here, because the wrap divides by it.
                if (this.loop)
                {
                    if (realIndex < 0)
                    {
                        var mod = realIndex % maxCount;
                        if (mod == 0)
                        {
                            realIndex = 0;
                        }
                        else
                        {
                            realIndex = maxCount + mod;
                        }
                    }
                    else if (realIndex >= maxCount)
                    {
                        realIndex %= maxCount;
                    }
                }

                var indexes = new List<RectTransform>();
                foreach (var rect in this.scrollRect.content) 
                {
                    if(!((RectTransform)rect).gameObject.activeSelf) continue;
                    indexes.Add((RectTransform)rect);
                    // A cell's data index is the wrapped index plus its id distance from index;
                    // with maxCount 5 and index 7, realIndex is 2, so a cell at id 9 gets 4 and
                    // one at id 10 gets 5, wrapped to 0.
                    var id = Position2Id(((RectTransform)rect).anchoredPosition);
                    var diff = id - this.index;
                    var next = realIndex + diff;
                    if (!this.loop && (next < 0 || next >= maxCount)) continue;

                    // Adds or subtracts maxCount once only, which covers cells lying within
                    // maxCount ids of index.
                    if (next < 0)
                    {
                        next = maxCount + next;
                    }
                    else if (next >= maxCount)
                    {
                        next -= maxCount;
                    }
                    ((RectTransform)rect).name = next.ToString();

                    // Without a callback, only the cell names are updated.
                    if (this.onUpdateIndex != null)
                    {
                        onUpdateIndex(next, ((RectTransform)rect).gameObject);
                    }
                }
            }
        
            /// <summary>
            /// アイテムの更新
            /// </summary>
            /// <param name="index">現在値</param>
            public void UpdateItems(int index)
            {
                // Keeps cells on ids index..index+showCount-1 plus a margin on both sides, and
                // moves only cells whose id falls outside that set.
                var indexes = new List<RectTransform>();
                var itemCount = 0;
                int showCount;

                var rects = new Dictionary<int, RectTransform>();
                var isUpdated = false;

                var current = new List<int>();
                var indexCache = new List<int>();
                // current holds the ids already occupied and rects maps each id to a cell; after
                // the next loops rects keeps only cells whose id is not wanted.
                foreach (var rect in this.scrollRect.content) 
                {
                    if(!((RectTransform)rect).gameObject.activeSelf) continue;
                    indexes.Add((RectTransform)rect);
                    var pos = Position2Id(((RectTransform)rect).anchoredPosition);
                    current.AddIfNotExists(pos);
                    rects[pos] = (RectTransform)rect;
                }
                itemCount = indexes.Count;

                // Number of visible cells: one line for the list modes, rowCount * columnCount for
                // the grids.
                switch (this.direction)
                {
                case Direction.HORIZONTAL:
                    showCount = this.columnCount;
                    break;
                case Direction.VERTICAL:
                    showCount = this.rowCount;
                    break;
                default:
                    showCount = this.rowCount * this.columnCount;
                    break;
                }

                for(var i = 0; i < showCount; i++)
                {
                    var next = index + i;
                    // Without loop, ids outside 0..maxCount-1 get no cell.
                    if (!this.loop && (next < 0 || next >= maxCount)) continue;
                    indexCache.AddIfNotExists(next);
                    if (rects.ContainsKey(next))
                    {
                        rects.Remove(next);
                    }
                }

                // Surplus cells go alternately after and before the window; index 10, showCount 3
                // and 7 active cells give ids 13, 9, 14 and 8.
                var difference = itemCount - showCount;
                if (difference > 0)
                {
                    for (var i = 0; i < difference; i++)
                    {
                        int next;
                        if (i % 2 == 0)
                        {
                            next = index + showCount + i/2;
                        }
                        else
                        {
                            next = index - (i/2 + 1);
                        }
                        if (!this.loop && (next < 0 || next >= maxCount)) continue;
                        indexCache.AddIfNotExists(next);
                        if (rects.ContainsKey(next))
                        {
                            rects.Remove(next);
                        }
                    }
                }

                // The unwanted cells become spares, to be moved into wanted ids that no cell
                // occupies yet.
                var queue = new Queue<RectTransform>(rects.Values);

                for(var i = 0; i < indexCache.Count; i++)
                {
                    // When spares run out, the remaining wanted ids stay empty.
                    if(queue.Count == 0)
                    {
                        break;
                    }
                    
                    var next = indexCache[i];

                    if(current.Contains(next))
                    {
                        continue;
                    }
                    var rect = queue.Dequeue();
                    var next_position = Id2Position(next);
                    rect.anchoredPosition = next_position;
                    isUpdated = true;
                }

                // Data is rebound only when a cell moved and a callback is set.
                if (this.onUpdateIndex != null)
                {
                    if (isUpdated)
                    {
                        this.ForceUpdate();
                    }
                }
            }


            /// <summary>
            /// Inverse of Position2Id: x grows with columns and y goes negative with rows.
            /// </summary>
            private Vector2 Id2Position(int id)
            {
                var ret = Vector2.zero;
                switch (this.direction)
                {
                case Direction.HORIZONTAL:
                    ret.x = id * cellSize.x;
                    break;
                case Direction.VERTICAL:
                    ret.y = -id * cellSize.y;
                    break;
                case Direction.GRID_HORIZONTAL:
                    // C# division truncates toward zero and % keeps the dividend's sign, so
                    // negative ids are handled apart; with rowCount 3, id -1 lands at column -1,
                    // row 2, and id -3 at column -1, row 0.
                    if (id < 0)
                    {
                        var column = (id / rowCount) - 1;
                        var row = rowCount + (id % rowCount);
                        if (id % rowCount == 0)
                        {
                            column ++;
                            row = 0;
                        }
                        ret.x = column * cellSize.x;
                        ret.y = -row * cellSize.y;
                    }
                    else
                    {
                        ret.x = (id / rowCount) * cellSize.x;
                        ret.y = -(id % rowCount) * cellSize.y;
                    }
                    break;
                case Direction.GRID_VERTICAL:
                    // Same handling by columns; with columnCount 4, id -1 lands at column 3 on row
                    // -1, one row above row 0.
                    if (id < 0)
                    {
                        var column =  columnCount + (id % columnCount);
                        var row = (id / columnCount) - 1;
                        if (id % columnCount == 0)
                        {
                            column = 0;
                            row ++;
                        }
                        ret.x = column * cellSize.x;
                        ret.y = -row * cellSize.y;
                    }
                    else
                    {
                        ret.x = (id % columnCount) * cellSize.x;
                        ret.y = -(id / columnCount) * cellSize.y;
                    }
                    break;
                }
                return ret;
            }

            /// <summary>
            /// Rounds to the nearest cell, so HORIZONTAL with cellSize.x 200 and x 450 gives 2.
            /// Grid ids count rows within a column for GRID_HORIZONTAL and columns within a row for
            /// GRID_VERTICAL.
            /// </summary>
            private int Position2Id(Vector2 position)
            {
                int ret = 0;
                switch(this.direction)
                {
                case Direction.HORIZONTAL:
                    ret = Mathf.RoundToInt(position.x / cellSize.x);
                    break;
                case Direction.VERTICAL:
                    ret = Mathf.RoundToInt(-position.y / cellSize.y);
                    break;
                case Direction.GRID_HORIZONTAL:
                    ret = Mathf.RoundToInt(position.x / cellSize.x) * rowCount + Mathf.RoundToInt(-position.y / cellSize.y);
                    break;
                case Direction.GRID_VERTICAL:
                    ret = Mathf.RoundToInt(-position.y / cellSize.y) * columnCount + Mathf.RoundToInt(position.x / cellSize.x);
                    break;
                }
                return ret;
            }

            /// <summary>
            /// onCenterChange is a multicast delegate, so every subscribed handler runs.
            /// </summary>
            public void ExecuteChangeIndexAction(int index)
            {
                if(this.onCenterChange != null)
                {
                    this.onCenterChange(index);

                }

            }
        }
    }
