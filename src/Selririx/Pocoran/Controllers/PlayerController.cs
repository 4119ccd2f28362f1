/*
 * Walks a character across an isometric grid to whichever tile the player left-clicks. Awake
 * places it on tile (0,0,0) and sets up a click stream, which turns the mouse position into a
 * tile. SetPath then gets a queue of tiles from ANodeLogic, and MoveTo steps toward each tile in
 * turn every frame. All positions are measured at pivot, while the offsets are applied to the
 * whole transform, so the pivot is what lands on each tile. SetPath and MoveTo share path, next
 * and isMoving.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Common;
using UniRx;
using UniRx.Triggers;
using System.Linq;

namespace Selririx.Pocoran.Controllers
{
    public class PlayerController : CustomMonoBehaviour
    {
        public float speed = 1.0f;
        public GridTileData gridTileData;

        public Transform pivot;
        public System.IObservable<IsometricPosition> ClickFieldObservable { get; private set; }
        public IsometricPosition CurrentPosition { get; set; }

        private Queue<IsometricPosition> path = new Queue<IsometricPosition>();

        private ANodeLogic aNodeLogic;

        private bool isMoving;
        private Vector3 next;


        void Awake()
        {
            Initialize();
        }

        public void Initialize()
        {
            aNodeLogic = new ANodeLogic();

            // 今いる場所を登録
            CurrentPosition = new IsometricPosition(0, 0, 0);
            SetPosition(CurrentPosition);

            // The Vector2 cast drops z, so camera depth doesn't change the picked tile.
            // Publish().RefCount() lets every subscriber share one Update stream.
            ClickFieldObservable = this.UpdateAsObservable()
                                       .Where(_ => Input.GetMouseButtonDown(0))
                                       .Select(_ => gridTileData.WorldToIsometricPoint((Vector3)(Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition), 0))
                                       .Publish().RefCount();

            ClickFieldObservable.Subscribe(i => {
                // クリックした座標へ移動
                SetPath(i);
            });

            // Runs MoveTo only on frames where a path is being walked.
            this.UpdateAsObservable().Where(_ => isMoving).Subscribe(_ =>
            {
                MoveTo();
            });
        }

        public void SetPath(IsometricPosition targetPosition)
        {
            // The start tile comes from the pivot's actual position, because only SetPosition
            // updates CurrentPosition.
            var startPosition = gridTileData.WorldToIsometricPoint(pivot.position, 0);
            UnityEngine.Debug.Log("start : " + startPosition.x + ", " + startPosition.y);
            path = aNodeLogic.GetResult(GridManager.Instance, startPosition, targetPosition, 0);    // 探索アルゴリズムを適用
            // The queue from GetResult must hold at least one tile, because Dequeue throws on an
            // empty queue.
            next = gridTileData.IsometricToWorldPoint(path.Dequeue());
            isMoving = true;
        }

        public void MoveTo()
        {
            // The exact comparison works because MoveTowards returns the target itself once it is
            // within one step. For example, with speed 1 and deltaTime 0.02, each step is 0.02
            // units, so a waypoint 0.5 units away is reached after 25 frames.
            if (next.x != pivot.position.x || next.y != pivot.position.y)
            {
                // Adds the pivot's move for this frame to the transform; z is left unchanged.
                this.transform.position += (Vector3)(Vector2.MoveTowards(pivot.position, next, Time.deltaTime * speed) - (Vector2)pivot.position);
            }
            else
            {
                if (path.Count > 0)
                {
                    next = gridTileData.IsometricToWorldPoint(path.Dequeue());
                    // On arrival the next tile is taken and stepped toward in the same frame, so
                    // the walk never pauses for a frame between tiles.
                    this.transform.position += (Vector3)(Vector2.MoveTowards(pivot.position, next, Time.deltaTime * speed) - (Vector2)pivot.position);
                }
                else 
                {
                    // The queue is empty, so movement stops until the next SetPath.
                    isMoving = false;
                }
            }
        }

        public void SetPosition(IsometricPosition targetPosition)
        {
            // Shifts the transform by the gap between the pivot and the tile's centre, so the
            // pivot sits exactly on that tile.
            this.transform.position += gridTileData.IsometricToWorldPoint(targetPosition) - pivot.position;
            CurrentPosition = targetPosition;
        } 
    }
}
