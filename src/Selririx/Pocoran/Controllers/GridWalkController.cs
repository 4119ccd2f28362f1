/*
 * Moves a character across an isometric grid one cell at a time. Initialize creates the path
 * finder and subscribes a per-frame callback that runs MoveTo while isMoving is set. SetPath, used
 * by every GoTo, asks ANodeLogic for a queue of cells starting from the pivot's cell, trims the
 * end of the queue, and starts the walk. MoveTo steps the transform toward each cell and dequeues
 * the next one on arrival. When the queue is empty, QuitMove stops the walk, plays Stand and
 * publishes the final cell. The random-walk helpers pick targets and retry up to 50 times until a
 * walk can start.
 */
#region

using System;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;
using UniLinq;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using Object = UnityEngine.Object;

#endregion

namespace Selririx.Pocoran.Controllers
{
    public class GridWalkController : CustomMonoBehaviour
    {
        /// <summary>
        /// World units per second. The step is halved whenever the next cell's z differs from the
        /// current cell's z.
        /// </summary>
        [HideInInspector]
        public static readonly float speed = 2.0f;

        public Transform pivot;
        [HideInInspector]
        public SkeletonAnimation sk;

        public ManekinController manekin;
        [HideInInspector]
        public bool isReady = false;
        [HideInInspector]
        public bool isMoving = false;
        /// <summary>
        /// Cell the character last reached. It is updated on arrival at each cell and by
        /// SetPosition and QuitMove, and Turn measures direction from it.
        /// </summary>
        [SerializeField]
        private IsometricPosition currentPosition;

        public IsometricPosition CurrentPosition
        {
            set { currentPosition = value; }
            get { return currentPosition; }
        }

        /// <summary>
        /// Cells still to visit after nextIso. SetPath replaces this queue each time it runs.
        /// </summary>
        private Queue<IsometricPosition> path = new Queue<IsometricPosition>();
        private ANodeLogic aNodeLogic;
        /// <summary>
        /// World point of nextIso, which is the target of the current step.
        /// </summary>
        private Vector3 next;
        private bool startAnimation;

        private Subject<IsometricPosition> onMoveEnd = new Subject<IsometricPosition>();

        /// <summary>
        /// Cell currently being walked to. QuitMove commits it to CurrentPosition.
        /// </summary>
        private IsometricPosition nextIso;

        /// <summary>
        /// Emits only from QuitMove, so a walk cut short by SetPosition never reports an end.
        /// </summary>
        public IObservable<IsometricPosition> OnMoveEndAsObservable
        {
            get { return onMoveEnd.AsObservable(); }
        }

        private void Awake()
        {
        }

        public GridWalkController Initialize(ManekinController manekin, Transform pivot)
        {
            this.pivot = pivot;
            return Initialize(manekin);
        }

        public GridWalkController Initialize(ManekinController manekin)
        {
            this.manekin = manekin;
            sk = manekin.Manekin;
            aNodeLogic = new ANodeLogic();

            // The subscription is disposed together with this component. Each call to Initialize
            // adds another subscription, so a second call would run MoveTo twice per frame.
            this.UpdateAsObservable()
                .Where(_ => isMoving)
                .Subscribe(_ => MoveTo())
                .AddTo(this);

            isReady = true;

            return this;
        }

        public void SetPosition(IsometricPosition targetPos, bool cameraMove = true)
        {
            // Stopping here skips QuitMove, so no Stand animation plays and no move-end event is
            // sent.
            isMoving = false; //移動中フラグを切る

            CurrentPosition = targetPos;
            nextIso = targetPos; //次の場所（ゴール）をセット
            // Moves the transform so that the pivot, not the transform's origin, lands on the
            // cell's world point.
            var tgtpos = transform.position + IsometricUtil.IsometricToWorldPoint(targetPos) - pivot.position;

            transform.position = tgtpos;

            if (cameraMove)
            {
                SingletonMonoBehaviour<CameraMoveManager>.Instance.SetPlayerCameraPosition(tgtpos);
            }
        }

        public void GoTo(IsometricPosition to)
        {
            GoTo(to, 0, 0);
        }

        public void GoTo(IsometricPosition to, int nearby, int pathLimit = 0)
        {
            SetPath(to, nearby, pathLimit);
        }

        /// <summary>
        /// Walks to the first target in the list that yields a non-empty path.
        /// </summary>
        public void GoTo(List<IsometricPosition> tos)
        {
            foreach (IsometricPosition to in tos)
            {
                if (SetPath(to, 0))
                {
                    break;
                }
            }
        }

        public bool SetPath(IsometricPosition to, int nearby, int pathLimit = 0)
        {
            path.Clear();
            var from = IsometricUtil.WorldToIsometricPoint(pivot.position);
            // The path starts at the cell under the pivot.
            path = aNodeLogic.GetResult(SingletonMonoBehaviour<GridManager>.Instance, from, to, pathLimit);
            // Drops the last `nearby` cells so the character stops short. For example, a 5-cell
            // path with nearby 2 walks 3 cells.
            path = RemoveLast(path, nearby);
            // On an empty result, isMoving keeps its old value. A walk already in progress then
            // finishes its current step and calls QuitMove.
            if (path != null && path.Count > 0)
            {
                nextIso = path.Dequeue();
                next = IsometricUtil.IsometricToWorldPoint(nextIso);
                isMoving = true;
                return true;
            }
            else
            {
                return false;
            }
        }

        private void MoveTo()
        {
            // Arrival compares only x and y, rounded to 4 decimals. MoveTowards lands exactly on
            // `next` once the step covers the remaining distance, so this test is reached.
            if (System.Math.Round(next.x, 4) != System.Math.Round( pivot.position.x,4) || System.Math.Round(next.y ,4) != System.Math.Round( pivot.position.y,4))
            {
                // Run starts once per walk. QuitMove resets the flag.
                if (startAnimation == false)
                {
                    manekin.TextureController.AnimationController.SetAnimation("Run", 0, true, null, false, false, false);
                    startAnimation = true;
                }

                // At 60 fps, deltaTime is about 0.0167, so the step is about 0.033 units on one
                // level and about 0.0167 when z changes.
                float step = Time.deltaTime * (nextIso.z == CurrentPosition.z ? speed : speed/2f) ;
                // Shifts the transform by the pivot's 2D delta, so the pivot travels toward `next`
                // and the transform's z is untouched.
                transform.position += (Vector3)(Vector2.MoveTowards(pivot.position, next, step) - (Vector2)pivot.position);
            }
            else
            {
                // On arrival, the next cell is dequeued and stepped toward in the same frame, so
                // there is no idle frame at each cell.
                if (path != null && path.Count > 0)
                {
                    CurrentPosition = nextIso;
                    nextIso = path.Dequeue(); //次の目的地を格納
                    
                    // Turn compares against the CurrentPosition that was just updated.
                    Turn(nextIso); //キャラ反転
                    next = IsometricUtil.IsometricToWorldPoint(nextIso); //次の目的地に向けて歩いて行く


                    float step = Time.deltaTime * (nextIso.z == CurrentPosition.z ? speed : speed/2f);
                    transform.position += (Vector3)(Vector2.MoveTowards(pivot.position, next, step) - (Vector2)pivot.position);
                }
                else
                {
                    QuitMove();
                }
            }
        }

        public void QuitMove()
        {
            CurrentPosition = nextIso;
            isMoving = false;
            manekin.TextureController.AnimationController.SetAnimation("Stand", 0, false, null, false, false, false);
            startAnimation = false;
            onMoveEnd.OnNext(CurrentPosition);
        }

        /// <summary>
        /// 指定した座標に動けるかどうか
        /// </summary>
        /// <param name="isopos">Isopos.</param>
        public bool CanMove(IsometricPosition isopos)
        {
            // Cells the grid reports as not existing count as walkable. Any exception from the
            // lookup counts as blocked.
            try
            {
                var state = SingletonMonoBehaviour<GridManager>.Instance.GetState(isopos);
                if (state.isExist && !state.canStandOn)
                    return false;
                else
                    return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool TryWalk(int x, int y, int pathLimit = 0)
        {
            // The target is an offset from the pivot's cell. The method returns true once CanMove
            // passes, even if GoTo then finds no path.
            var from = IsometricUtil.WorldToIsometricPoint(pivot.transform.position);
            var to = from + new IsometricPosition(x, y);
            bool canmove = CanMove(to);
            if (canmove)
            {
                GoTo(to, 0, pathLimit);
                return true;
            }

            return false;
        }

        public void RandomWalk(int range = 5)
        {
            for (int i = 50; i > 0; i--)
            {
                // The integer Random.Range excludes its upper bound, so range 5 gives offsets from
                // -5 to 4.
                var x = UnityEngine.Random.Range(-range, range);
                var y = UnityEngine.Random.Range(-range, range);
                bool b = TryWalk(x, y, 100);
                if (b)
                {
                    break;
                }
            }
        }

        public void RandomWalkExceptRange(int fromX, int toX, int fromY, int toY, int maxRange = 8)
        {
            for (int i = 50; i > 0; i--)
            {
                // Picks either the low band [-maxRange, fromX) or the high band [toX, maxRange)
                // with equal chance. For example, fromX -2, toX 3 and maxRange 8 give x in -8..-3
                // or 3..7.
                var stX = UnityEngine.Random.Range(-maxRange, fromX);
                var endX = UnityEngine.Random.Range(toX, maxRange);
                var x = UnityEngine.Random.Range(0, 2) != 0 ? endX : stX;

                var stY = UnityEngine.Random.Range(-maxRange, fromY);
                var endY = UnityEngine.Random.Range(toY, maxRange);
                var y = UnityEngine.Random.Range(0, 2) != 0 ? endY : stY;

                var b = TryWalk(x, y);
                if (b)
                {
                    break;
                }
            }
        }

        public void WalkRandomToItem(List<GridItem> gridItems)
        {
            var target = gridItems.GetRandom();

            // The cast truncates the item's coordinates.
            var x = (int) target.x;
            var y = (int) target.y;

            var tgt = new IsometricPosition(x, y);

            var walkedX = tgt.x;
            var walkedY = tgt.y;

            // After each blocked cell, every coordinate moves one step toward zero. A coordinate
            // at 0 becomes 1, so it then alternates between 0 and 1.
            for (int i = 50; i > 0; i--)
            {
                if (CanMove(tgt))
                {
                    GoTo(tgt);
                    break;
                }

                if (walkedX > 0)
                {
                    walkedX--;
                }
                else
                {
                    walkedX++;
                }


                if (walkedY > 0)
                {
                    walkedY--;
                }
                else
                {
                    walkedY++;
                }

                tgt.x = walkedX;
                tgt.y = walkedY;
            }
        }

        /// <summary>
        /// Mirrors the sprite horizontally by negating the x scale.
        /// </summary>
        void Flip()
        {
            Vector3 theScale = transform.localScale;
            theScale.x *= -1;
            transform.localScale = theScale;
        }

        /// <summary>
        /// Sets the scale to (-1,1,1) when x grows more than y, and to (1,1,1) when y grows more.
        /// Ties keep the current facing. Other scale values are overwritten.
        /// </summary>
        public void Turn(IsometricPosition targetPosition)
        {
            var diff = targetPosition - currentPosition;
            if (diff.x > diff.y)
            {
                transform.localScale = new Vector3(-1f, 1, 1);
            }
            else if (diff.x < diff.y)
            {
                transform.localScale = Vector3.one;
            }
        }

        /// <summary>
        /// Drains `original` and keeps each element only if at least `offset` entries remain after
        /// it. For example, 5 cells with offset 2 keep the first 3, offset 0 keeps all, and a count
        /// of offset or less yields an empty queue.
        /// </summary>
        Queue<IsometricPosition> RemoveLast(Queue<IsometricPosition> original, int offset)
        {
            if (original != null && original.Count <= offset)
            {
                return new Queue<IsometricPosition>();
            }

            var removeLast = new Queue<IsometricPosition>();
            while (!original.IsNullOrEmpty<IsometricPosition>())
            {
                var p = original.Dequeue();
                if (original.Count >= offset)
                {
                    removeLast.Enqueue(p);
                }
            }

            return removeLast;
        }

        /// <summary>
        /// 現在移動してる場所（目的地直前場所）の座標を取得
        /// </summary>
        /// <returns>The movement position.</returns>
        public IsometricPosition? GetMovementPosition()
        {
            // Returns the final cell of the trimmed walk. It returns null once that cell has been
            // dequeued, including while the character is still walking to it.
            if (path.Count > 0)
            {
                return path.Last();
            }
            else
            {
                return null;
            }
        }

        private void DrawLine()
        {
            if (path != null && path.Count > 0)
            {
                // Aggregate pairs consecutive cells, and a debug line is drawn between each pair
                // for one frame.
                path.Aggregate((p, c) =>
                {
                    Debug.DrawLine(IsometricUtil.IsometricToWorldPoint(p), IsometricUtil.IsometricToWorldPoint(c));
                    return (c);
                });
            }
        }
    }
}
