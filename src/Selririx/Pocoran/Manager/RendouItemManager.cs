/*
 * Walks the local player to a piece of furniture and plays a paired character-and-furniture
 * animation, while tracking which walker occupies which animation point. TapPlay sends the player
 * to the point's start tile and, on arrival, hands off to Play; a later map click calls Cancel and
 * walks elsewhere. Play checks distance and occupancy, raises the character's sorting order above
 * the furniture, records the pair in usedPointMap, mirrors and places the character, then chains
 * an intro motion into a looping one. Cancel undoes that state: it removes the map entry, restores
 * player flags and position, and resets the furniture skeletons.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using Selririx.Framework;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Triggers;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Manager
{
    public class RendouItemManager : SingletonMonoBehaviour<RendouItemManager>
    {
        /// <summary>
        /// Walker-to-point map of every animation in progress; Play adds an entry only after all
        /// its checks pass, and it is removed by Cancel or by the visitor loop callback in Play, so
        /// Play's own occupancy check keeps Dictionary.Add from seeing a duplicate key.
        /// </summary>
        public Dictionary<GridWalkController, AnimationPoint> usedPointMap = new Dictionary<GridWalkController, AnimationPoint>();
        /// <summary>
        /// True from the start of TapPlay's walk until arrival or TryCancelRendouMotionStart; it
        /// blocks further taps and makes the click subscription ignore clicks made during the walk.
        /// </summary>
        public bool isOnWayToItem = false;
        /// <summary>
        /// Kept so that TryCancelRendouMotionStart can drop the pending arrival handler before the
        /// walker gets there.
        /// </summary>
        private IDisposable currentOnMoveEndDisposable;
        protected override void Awake()
        {
            Initialize();
        }

        public void Initialize()
        {
            usedPointMap.Clear();
        }

        /// <summary>
        /// 家具タップしたときのイベント
        /// </summary>
        public void TapPlay(AnimationPoint animationPoint)
        {
            if (isOnWayToItem)
            {
                return;
            }

            PlayerBase player = ColomeUtil.GetMyPlayer();

            IsometricPosition itemMinimumPosition = animationPoint.gridItemController.gridTile.Min;
            // The start position is converted at the height of the item's lowest tile, so the walk
            // target sits on the item's floor level.
            IsometricPosition startIsoPos = IsometricUtil.WorldToIsometricPoint(animationPoint.GetStartPos(),
                                                                                itemMinimumPosition.z);

            isOnWayToItem = true;
            player.gridWalk.GoTo(startIsoPos);
            // FirstOrDefault reacts only to the first move-end after this GoTo and then completes;
            // the completion callback stands the player and re-enables idling whether Play
            // succeeded or rejected the request.
            currentOnMoveEndDisposable = player.gridWalk.OnMoveEndAsObservable.FirstOrDefault().Subscribe(_ =>
            {
                isOnWayToItem = false;
                RendouItemManager.Instance.Play(animationPoint, player.gridWalk, true
                    , animPlay =>
                    {
                        player.manekin.AnimationController.Stand();
                        PlayerManager.Instance.idlingMotionStop = false;
                    });
            });

            // タップで移動したときの演出
            this.OnInputMouseClickAsObservable()
                .Select(_ => GridManager.Instance.FindStandablePosition(Camera.main.ScreenToWorldPoint(Input.mousePosition)))
                .Where(_ => isOnWayToItem == false)
                .FirstOrDefault()
                .Subscribe(x =>
                {
                    // Fires on the first click made while not walking; Cancel returns at once
                    // unless the walker still holds a point, so after a rejected Play the click
                    // only moves the player to the standable tile, if one was found.
                    Cancel(animationPoint, player.gridWalk);
                    if (x.HasValue) player.gridWalk.GoTo(x.Value);
                });
        }

        /// <summary>
        /// 家具に向かってる最中に会話等が入った場合のキャンセル処理
        /// </summary>
        public void TryCancelRendouMotionStart()
        {
            // Disposing the subscription means arrival no longer triggers Play; outside a walk
            // this does nothing.
            if (isOnWayToItem)
            {
                isOnWayToItem = false;
                currentOnMoveEndDisposable.Dispose();
            }
        }

        /// <summary>
        /// 家具タップしたときのイベント
        /// </summary>
        public void Play(AnimationPoint ap, GridWalkController gridWalk, bool isMine, Action<bool> complete = null)
        {
            IsometricPosition itemIsoPos = ap.gridItemController.gridItem.GetPosition();
            IsometricPosition playerIsoPos = gridWalk.CurrentPosition;
            var distance = itemIsoPos - playerIsoPos;
            // Rejects when the item is too far from the walker's current tile, e.g. a plane
            // distance of 3 reports false, while 2 proceeds.
            if (distance.PlaneDistance > 2)
            {
                if (complete != null) complete(false);
                return;
            }

            SkeletonAnimation sk = gridWalk.sk;
            // Re-enables automatic sorting on the character's parent, undoing the stop set before
            // the sorting order is overridden.
            Action onPlayFinish = () =>
            {
                sk.gameObject.transform.parent.GetComponent<ManekinSorting>().isStopSorting = false;
            };

            // 使用中のアニメーションだった場合はスキップする
            bool gridWalkPointUsed = UseAnimationPoint(gridWalk);
            // Rejected if this walker already holds a point, or if any held point belongs to an
            // item with the same ownedIdentifiedItemId, so one item serves one walker at a time
            // even when it has several points.
            bool gridItemUsed = UseAnimationPoint(ap);
            if (gridWalkPointUsed || gridItemUsed)
            {
                if (complete != null)
                {
                    Debug.Log("Already Used");
                    complete(false);
                }
                return;
            }

            GridItemController gic = ap.gridItemController;
            PolygonCollider2D collider = gic.GetComponentInChildren<PolygonCollider2D>();
            Renderer renderer = collider.gameObject.GetComponent<Renderer>();

            int upperY = 0;
            var actionModel = ap.actionModel;
            SkeletonAnimation backItemSk = null;
            SkeletonAnimation middleItemSk = null;
            SkeletonAnimation frontItemSk = null;

            // var tileObjectは取得できないapがあるため、残っているrendererから取得できたかどうか判定する
            if (renderer != null && renderer.bounds.max != Vector3.zero)
            {
                upperY = renderer.sortingOrder;
            }
            else
            {
                // multiple renderer contains renderer
                // but collider doesnt have it
                // pickup defferent renderer
                // select most upper order
                Renderer[] renderers = collider.gameObject.GetComponentsInChildren<Renderer>();
                // Only the "back" child sets upperY; "middle" and "front" only supply skeletons
                // for the synced item animations, and the else-if order counts a name containing
                // both "back" and "front" as back.
                foreach (Renderer rend in renderers)
                {
                    if (rend.name.Contains("back"))
                    {
                        upperY = rend.sortingOrder;
                        backItemSk = rend.gameObject.GetComponent<SkeletonAnimation>();
                    }
                    else if (rend.name.Contains("middle"))
                    {
                        middleItemSk = rend.gameObject.GetComponent<SkeletonAnimation>();
                    }
                    else if (rend.name.Contains("front"))
                    {
                        frontItemSk = rend.gameObject.GetComponent<SkeletonAnimation>();
                    }
                }
            }

            // Sorting is stopped so the fixed order is not overwritten; e.g. a back layer at order
            // 40 puts the character at 41, and when no renderer is found upperY stays 0, giving 1.
            sk.gameObject.transform.parent.GetComponent<ManekinSorting>().isStopSorting = true;
            MeshRenderer meshrend = sk.GetComponent<MeshRenderer>();
            meshrend.sortingOrder = upperY + 1;

            string manekinAnimation = ap.actionModel.ManekinAnimation;

            // With no motion name, nothing has been recorded or frozen yet, so restoring sorting
            // and reporting false is all that needs undoing.
            if (String.IsNullOrEmpty(manekinAnimation))
            {
                onPlayFinish();
                if (complete != null) complete(false);
                return;
            }

            // Recorded only after every rejection check, so the earlier returns leave the map
            // untouched.
            usedPointMap.Add(gridWalk, ap);
            // The local player has its movement and idling stopped through PlayerManager; a
            // visitor is instead marked as in an idling motion.
            if (isMine)
            {
                PlayerManager.Instance.stop = true;
                PlayerManager.Instance.idlingMotionStop = true;
            }
            else
            {
                VisitorController visitor = gridWalk.gameObject.GetComponent<VisitorController>();
                if (visitor != null) visitor.isInIdlingMotion = true;
            }

            Transform manekinTransform = gridWalk.transform;
            // Only x and y are kept, so the position restored after a visitor's motion has z set
            // to 0.
            Vector3 beforePos = new Vector3(manekinTransform.position.x, manekinTransform.position.y);

            Vector3 beforeLocalScale = new Vector3(manekinTransform.localScale.x, manekinTransform.localScale.y, manekinTransform.localScale.z);

            // Facing is first normalised to +1 so that the flip below starts from a known
            // direction.
            if (manekinTransform.localScale.x == -1)
                manekinTransform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

            // manekinがなめ向きにしてから、flipXしないといけないので、ここ以下で、flipXの処理を行う
            GridItemController giController = ap.gridItemController;
            // With AnimationFlipX 1 the character is mirrored when the item is mirrored (scale x
            // -1); otherwise it is mirrored when the item is not, e.g. flag 0 with item scale 1
            // gives character scale -1. Both comparisons are exact, so other scale values leave
            // the character unflipped.
            if (ap.actionModel.AnimationFlipX == 1)
            {
                if (giController.transform.localScale.x == -1)
                    manekinTransform.localScale = new Vector3(-1.0f, 1.0f, 1.0f);
            }
            else
            {
                if (giController.transform.localScale.x == 1)
                    manekinTransform.localScale = new Vector3(-1.0f, 1.0f, 1.0f);
            }

            manekinTransform.position = ap.GetAnimationPos();
            // ManekinAnimation holds "intro,loop"; with any other number of names no motion
            // starts, and the point stays recorded until Cancel.
            string[] motionNames = manekinAnimation.Split(',');
            if (motionNames.Length == 2)
            {
                // The intro plays once; its callback starts the item loops (index 1) together with
                // the looping character motion.
                sk.SetAnimation(motionNames[0], false, () =>
                      {
                          SetItemAnimations(actionModel, frontItemSk, middleItemSk, backItemSk);
                          sk.SetAnimationEx(motionNames[1], true, () =>
                              {
                                  // For a visitor this callback restores the items, sorting, map
                                  // entry, position, scale and idling flag and reports true; for
                                  // the local player it does nothing, leaving the state for
                                  // Cancel.
                                  if (isMine == false)
                                  {
                                      ResetItemAnimations(actionModel, frontItemSk, middleItemSk, backItemSk);
                                      onPlayFinish();
                                      usedPointMap.Remove(gridWalk);

                                      manekinTransform.position = beforePos;
                                      manekinTransform.localScale = beforeLocalScale;

                                      gridWalk.gameObject.GetComponent<ManekinSorting>().isStopSorting = false;
                                      if (complete != null) complete(true);

                                      VisitorController visitor = gridWalk.gameObject.GetComponent<VisitorController>();
                                      if (visitor != null) visitor.isInIdlingMotion = false;
                                  }
                              });
                      });
            }
        }


        /// <summary>
        /// Releases a walker's point and restores the state Play changed; it returns at once if the
        /// walker holds no point.
        /// </summary>
        public void Cancel(AnimationPoint ap, GridWalkController gridwalkController)
        {
            if (UseAnimationPoint(gridwalkController) == false) return;
            GridItemController gic = ap.gridItemController;

            PolygonCollider2D collider = gic.GetComponentInChildren<PolygonCollider2D>();
            Renderer renderer = collider.gameObject.GetComponent<Renderer>();

            SkeletonAnimation backItemSk = null;
            SkeletonAnimation middleItemSk = null;
            SkeletonAnimation frontItemSk = null;
            // var tileObjectは取得できないapがあるため、残っているrendererから取得できたかどうか判定する
            if (renderer == null || renderer.bounds.min == Vector3.zero)
            {
                // processed above because of Item Group
                Renderer[] renderers = collider.gameObject.GetComponentsInChildren<Renderer>();
                foreach (Renderer rend in renderers)
                {
                    if (rend.name.Contains("back"))
                    {
                        backItemSk = rend.gameObject.GetComponent<SkeletonAnimation>();
                    }
                    else if (rend.name.Contains("middle"))
                    {
                        middleItemSk = rend.gameObject.GetComponent<SkeletonAnimation>();
                    }
                    else if (rend.name.Contains("front"))
                    {
                        frontItemSk = rend.gameObject.GetComponent<SkeletonAnimation>();
                    }
                }
            }

            usedPointMap.Remove(gridwalkController);

            // PlayerManager flags are restored only when the walker is the local player, matching
            // the isMine branch in Play.
            if (IsMyPlayer(gridwalkController))
            {
                PlayerManager.Instance.stop = false;
                PlayerManager.Instance.idlingMotionStop = false;
            }

            // With an end point on a standable tile (checked at height 0) the walker is moved to
            // the point's end position; otherwise it snaps back to the world position of its
            // current tile, and without an end point it stays where it is.
            var endPoint = ap.endPoint;
            if (endPoint != null)
            {
                var endIso = IsometricUtil.WorldToIsometricPoint(endPoint.transform.position, 0);
                if (GridManager.Instance.IsStandable(endIso) == false)
                {
                    gridwalkController.transform.position = IsometricUtil.IsometricToWorldPoint(gridwalkController.CurrentPosition);
                }
                else
                {
                    gridwalkController.transform.position = ap.GetEndPos();
                }
            }

            // The character skeleton is reset and stood up, then sorting is re-enabled and the
            // item skeletons are reset.
            gridwalkController.sk.Reset();

            gridwalkController.manekin.AnimationController.Stand();
            gridwalkController.sk.gameObject.transform.parent.GetComponent<ManekinSorting>().isStopSorting = false;
            ResetItemAnimations(ap.actionModel, frontItemSk, middleItemSk, backItemSk);
        }

        // 使われてるかどうか
        public bool IsInMotion(GridWalkController gw)
        {
            return usedPointMap.ContainsKey(gw);
        }

        // 特定のgridwalkControllerに対応するanimation point を返す
        private AnimationPoint GetCurrentAnimationPoint(GridWalkController gwc)
        {
            // Linear scan of the map by key; returns null when the walker holds no point.
            foreach (KeyValuePair<GridWalkController, AnimationPoint> pair in usedPointMap)
            {
                if (pair.Key == gwc) return pair.Value;
            }
            return null;
        }

        private bool IsMyPlayer(GridWalkController gw)
        {
            PlayerBase playerbase = ColomeUtil.GetMyPlayer();
            // True only when the local player has a walker and it is this same instance.
            if (playerbase.gridWalk != null && playerbase.gridWalk == gw)
                return true;

            return false;
        }

        /// <summary>
        /// True when the walker currently holds any point.
        /// </summary>
        private bool UseAnimationPoint(GridWalkController gwc)
        {
            AnimationPoint ap = GetCurrentAnimationPoint(gwc);
            return ap != null;
        }

        /// <summary>
        /// Matches by owned item id rather than by point, so two points on the same item count as
        /// one.
        /// </summary>
        private bool UseAnimationPoint(AnimationPoint ap)
        {
            foreach (KeyValuePair<GridWalkController, AnimationPoint> pair in usedPointMap)
            {
                if (pair.Value.gridItemController.gridItem.ownedIdentifiedItemId == ap.gridItemController.gridItem.ownedIdentifiedItemId)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 家具演出前の同時再生アニメーションの設定
        /// </summary>
        private void SetItemAnimations(RendouActionModel actionModel,
                                       SkeletonAnimation frontSk,
                                       SkeletonAnimation middleSk,
                                       SkeletonAnimation backSk)
        {
            // Each present skeleton loops entry 1 of its animation list; lists with fewer than two
            // entries and null skeletons are skipped.
            if (frontSk != null)
            {
                string[] frontAnimations = actionModel.GetFrontAnimations();
                if (frontAnimations.Length > 1)
                {
                    frontSk.SetAnimation(frontAnimations[1], true, null);
                }
            }

            if (middleSk != null)
            {
                string[] middleAnimations = actionModel.GetMiddleAnimations();
                if (middleAnimations.Length > 1)
                {
                    middleSk.SetAnimation(middleAnimations[1], true, null);
                }
            }

            if (backSk != null)
            {
                string[] backAnimations = actionModel.GetBackAnimations();
                if (backAnimations.Length > 1)
                {
                    backSk.SetAnimation(backAnimations[1], true, null);
                }
            }
        }

        /// <summary>
        /// 家具演出後の同時再生アニメーションの設定
        /// </summary>
        private void ResetItemAnimations(RendouActionModel actionModel,
                                         SkeletonAnimation frontSk,
                                         SkeletonAnimation middleSk,
                                         SkeletonAnimation backSk)
        {
            // Mirrors SetItemAnimations: each present skeleton plays entry 0 once, and lists with
            // fewer than two entries are left alone.
            if (frontSk != null)
            {
                string[] frontAnimations = actionModel.GetFrontAnimations();
                if (frontAnimations.Length > 1)
                {
                    frontSk.SetAnimation(frontAnimations[0], false, null);
                }
            }

            if (middleSk != null)
            {
                string[] middleAnimations = actionModel.GetMiddleAnimations();
                if (middleAnimations.Length > 1)
                {
                    middleSk.SetAnimation(middleAnimations[0], false, null);
                }
            }

            if (backSk != null)
            {
                string[] backAnimations = actionModel.GetBackAnimations();
                if (backAnimations.Length > 1)
                {
                    backSk.SetAnimation(backAnimations[0], false, null);
                }
            }
        }
    }
}
