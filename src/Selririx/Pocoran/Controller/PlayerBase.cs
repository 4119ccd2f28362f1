/*
 * Moves the player's avatar around the grid and runs its idle behaviour. Initialize starts
 * InnerInit, which waits for master and user data, loads the player manekin, adds a name balloon
 * and applies the stored visibility. One frame after the owned user data is applied, it starts
 * grid walking, click-to-move and the idle loop. Clicks that are not over UI are snapped to a
 * standable grid position and handed to gridWalk. After MAX_IDLE_SECOND seconds with no mouse
 * button held, a random roll picks an idle action. PlayerManager.idlingMotionStop is the lock that
 * keeps those actions from overlapping.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using Selririx.Framework;
using System;
using DG.Tweening;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Pocoran.Triggers;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Utils;


namespace Selririx.Pocoran.Controller
{
    public class PlayerBase : CustomMonoBehaviour
    {
        /// <summary>
        /// Click moves, random walks and the camera's follow condition all go through this walker;
        /// it gets the avatar only in InnerInit's delayed step.
        /// </summary>
        public GridWalkController gridWalk;

        [HideInInspector] public ManekinController manekinController;
        [HideInInspector] public ManekinTextureController manekin;
        [HideInInspector] public SkeletonAnimation sk;
        /// <summary>
        /// Becomes true only at the end of InnerInit's frame-delayed callback; the idle loop
        /// ignores frames until then.
        /// </summary>
        [HideInInspector] public bool isInit;

        /// <summary>
        /// Taken from this GameObject in InnerInit; click moves and idle actions clear its
        /// isStopSorting flag.
        /// </summary>
        [HideInInspector] private ManekinSorting sorting;

        /// <summary>
        /// If not set in the inspector, InnerInit searches the scene for one; it may still be null,
        /// which the click handler allows.
        /// </summary>
        [SerializeField] private MovementPointerController movementPointer;

        /// <summary>
        /// Name balloon created in InnerInit; SetManekinVisibility shows or hides it together with
        /// the avatar.
        /// </summary>
        private WorldPlayerNameController playerNameController;

        /// <summary>
        /// Range handed to gridWalk.RandomWalk by both idle branches that wander.
        /// </summary>
        private static readonly int RANDOM_WALK_RANGE = 5;

        /// <summary>
        /// Seconds without the left mouse button held before an idle action may start.
        /// </summary>
        public static readonly float MAX_IDLE_SECOND = 3f;

        /// <summary>
        /// Static, so every PlayerBase instance shares it; it is reset by InnerInit, while the
        /// mouse button is held and after each idle action.
        /// </summary>
        private static float currentIdleSecond = 0f;

        // Idlingアニメーションで移動できるrendouItem
        private List<GridItem> animationItemList = new List<GridItem>();

        public List<GridItem> AnimationGridItemList
        {
            get { return animationItemList; }
            set { animationItemList = value; }
        }

        /// <summary>
        /// Seconds the idle loop must have run before it may walk the avatar to an item's animation
        /// point.
        /// </summary>
        private float dontMoveTime = 3f;

        /// <summary>
        /// Keeps the requested visibility so InnerInit can apply it once the manekin exists, since
        /// this may be set before loading finishes.
        /// </summary>
        private bool isManekinVisibled = true;

        /// <summary>
        /// Clears items collected by an earlier run before InnerInit refills them; visibility is
        /// only stored here and applied when the manekin arrives.
        /// </summary>
        public void Initialize(bool isManekinVisibled)
        {
            this.isManekinVisibled = isManekinVisibled;
            animationItemList.Clear();
            StartCoroutine(InnerInit());
        }

        /// <summary>
        /// Hiding moves the avatar mesh to the "background" sorting layer instead of disabling it,
        /// while the name balloon is deactivated; each part is skipped if it does not exist yet,
        /// and the flag is kept for InnerInit.
        /// </summary>
        public void SetManekinVisibility(bool isVisible)
        {
            if (manekinController != null && manekinController.MeshRenderer != null)
            {
                // マネちゃんはInnerInitで作られるという面倒くさい構造でマネちゃんが作られていない場合のケアなど
                manekinController.MeshRenderer.sortingLayerName = isVisible ? "contents_high" : "background";
            }
        
            if (playerNameController != null)
            {
                playerNameController.gameObject.SetActive(isVisible);
            }

            isManekinVisibled = isVisible;
        }

        /// <summary>
        /// Order matters: the manekin is requested only after both master data and user data report
        /// ready, because the balloon creation below reads the profile name.
        /// </summary>
        private IEnumerator InnerInit()
        {
            currentIdleSecond = 0f;

            yield return new WaitUntil(() =>
                ApplicationMonoBehaviour<ServerMasterManager>.Instance.IsInit() &&
                ApplicationMonoBehaviour<UserDataManager>.Instance.IsInit()
            );

            // プレイヤーのユーザープロフィールを取得し、マネキンを作成
            ApplicationMonoBehaviour<ManekinManager>.Instance.GetPlayerManekin(res =>
            {
                manekinController = res;

                manekinController.Put(transform);

                playerNameController = SingletonMonoBehaviour<PlayerBalloonManager>.Instance.CreatePlayerName(ApplicationMonoBehaviour<UserDataManager>.Instance.GetProfile().name, false, gridWalk.pivot);

                manekin = manekinController.TextureController;

                // Applies the visibility stored by Initialize or an earlier SetManekinVisibility
                // call, now that the renderer exists.
                SetManekinVisibility(isManekinVisibled);

                // Grid walking, click movement and idle motions start only inside this callback
                // plus one frame, so isInit stays false until then.
                manekinController.SetOwnedUserData(0, () =>
                {
                    // UpdateCloset は1フレーム遅れてFade - Inでされるので、1フレームあければOK
                    Observable.TimerFrame(1).Subscribe(_ =>
                    {
                        manekinController.AnimationController.Stand();
                        sk = manekinController.Manekin;

                        gridWalk.Initialize(manekinController);
                        // Click movement is subscribed only here, so clicks before initialization
                        // finishes move nothing.
                        ListenClickMove();

                        ApplyIdlingMotion();
                        isInit = true;
                    }).AddTo(this.gameObject);
                });

                sorting = this.gameObject.GetComponent<ManekinSorting>();

                if (SingletonMonoBehaviour<CameraMoveManager>.Instance.PlayerCamera != null)
                {
                    // The camera follows this transform only while the walker is moving and
                    // neither of PlayerManager's stop flags is set.
                    SingletonMonoBehaviour<CameraMoveManager>.Instance.PlayerCamera.SetTarget(
                        this.transform,
                        () => gridWalk.isMoving == true && SingletonMonoBehaviour<PlayerManager>.Instance.stop == false &&
                              SingletonMonoBehaviour<PlayerManager>.Instance.idlingMotionStop == false);
                }
                else
                {
                    UnityEngine.Debug.Log("[PlayerBase] PlayerCamera is null !!");
                }
            });

            // Does not wait for the manekin callback; it runs as soon as the request has been
            // made.
            if (movementPointer == null)
            {
                movementPointer = GameObject.FindObjectOfType<MovementPointerController>();
            }
        }

        /// <summary>
        /// Polls each frame until the sub manekin is loaded and places it under this transform.
        /// Once its data is applied, it is scaled to 0.6 on x and y and moved to -2 on its local x
        /// axis.
        /// </summary>
        private IEnumerator SetupSubAvatar()
        {
            // loadingが終わっているかチェック
            while (!ApplicationMonoBehaviour<ManekinManager>.Instance.IsSubManekinInit())
            {
                yield return null;
            }

            // playerと同様の処理はManekinManagerに任せる
            var sub = ApplicationMonoBehaviour<ManekinManager>.Instance.playerSub;
            sub.Put(transform);
            sub.SetOwnedSubUserData(() =>
            {
                var manekin = sub.Manekin;
                manekin.transform.localScale = new Vector3(0.6f, 0.6f, 1.0f);
                manekin.transform.localPosition = new Vector3(-2.0f, 0f, 0f);
            });
        }

        /// <summary>
        /// Pipeline: clicks over any UI element are dropped; the rest are converted from screen to
        /// world point and snapped to a standable grid position, and only pass on if CanMovePlayer
        /// allows.
        /// </summary>
        private void ListenClickMove()
        {
            // クリック時に移動させる
            this.OnInputMouseClickAsObservable().Where(_ => IsClickMoveablePoint())
                .Select(_ => GridManager.Instance.FindStandablePosition(Camera.main.ScreenToWorldPoint(Input.mousePosition)))
                .Where(x => CanMovePlayer())
                .Subscribe(x =>
                {
                    // Cancels any linked-item motion and releases the idle lock before the new
                    // walk, so the idle loop can fire again later.
                    SingletonMonoBehaviour<RendouItemManager>.Instance.TryCancelRendouMotionStart();
                    sorting.isStopSorting = false;
                    SingletonMonoBehaviour<PlayerManager>.Instance.idlingMotionStop = false;
                    gridWalk.isMoving = false;
                    gridWalk.GoTo(x.Value);
                    var movementPosition = gridWalk.GetMovementPosition();
                    if (movementPointer != null && movementPosition.HasValue)
                    {
                        // タイミング的にここで呼ばないととれない情報なのでここで呼ぶ
                        movementPointer.Show(movementPosition.Value);
                    }
                }).AddTo(this);
        }

        /// <summary>
        /// マウスクリック（Ｐｏｃｏｒａｎフィールド）移動可能箇所ならtrue　不可能箇所ならfalse
        /// </summary>
        /// <returns></returns>
        public virtual bool IsClickMoveablePoint()
        {
            //クリック容認
            var elements = Utils.UGUIUtil.GetPointerOverUIObject();
            // A click counts as movable only when no UI element is under the pointer; a null
            // result is treated like an empty one.
            return elements == null || elements.Count == 0;
        }

        /// <summary>
        /// マネキンの移動制御
        /// </summary>
        public virtual bool CanMovePlayer()
        {
            // Virtual so subclasses can add conditions; the base needs the walker ready and
            // PlayerManager not stopped.
            return gridWalk.isReady && SingletonMonoBehaviour<PlayerManager>.Instance.stop == false;
        }

        public void ApplyIdlingMotion()
        {
            // チュートリアル強制再生モードの場合、もしくはユーザー作成直後の場合はIdle処理は行わない
            if (Manager.Tutorial.Is(101) || SceneManager.Instance.IsJustUserCreated())
            {
                return;
            }
			
            // AddTo ties the coroutine to this GameObject, so it is disposed when the object is
            // destroyed.
            Observable.FromCoroutine(InnerApplyIdlingMotion).Subscribe().AddTo(this.gameObject);
        }

        /// <summary>
        /// First waits until every grid item is initialized and collects those whose master reports
        /// IsRendouItem; the local flag bridges the callback-style wait into this coroutine.
        /// </summary>
        private IEnumerator InnerApplyIdlingMotion()
        {
            bool initAllGridITems = false;
            CoroutineCommon.WaitForCondition(
                () => { return ColomeUtil.IsInitAllGridItems(); },
                () =>
                {
                    var gridItemList = ColomeUtil.GetGridItemList();
                    foreach (var gridItem in gridItemList)
                    {
                        if (gridItem.gridItem.GetMaster().IsRendouItem())
                        {
                            animationItemList.Add(gridItem.gridItem);
                        }
                    }

                    initAllGridITems = true;
                });

            yield return new WaitUntil(() => { return initAllGridITems; });

            // ユーザーのクリックを検出する
            this.UpdateAsObservable().Subscribe(_ =>
            {
                // Each frame the left button is held resets the shared idle timer; otherwise frame
                // time is added. For example, about 3.02 s untouched at 60 fps passes the 3 s
                // check.
                if (Input.GetMouseButton(0))
                {
                    currentIdleSecond = 0f;
                }
                else
                {
                    currentIdleSecond += Time.deltaTime;
                }
            }).AddTo(this);

            // ユーザーのクリックが指定した時間以上されなかったらマネキンを適当に動かす
            var dontMoveToRendouItemTime = 0f;
            // dontMoveToRendouItemTime counts every frame since this subscription and is never
            // reset here, so after 3 s only CanMove gates the item branch. A frame reaches
            // Subscribe only when idle time exceeds 3 s, init is done and no idle action holds the
            // lock.
            this.UpdateAsObservable()
                .Do(_     => dontMoveToRendouItemTime += Time.deltaTime)
                .Where(_  => currentIdleSecond > MAX_IDLE_SECOND && this.isInit)
                .Where(_  => SingletonMonoBehaviour<PlayerManager>.Instance.idlingMotionStop == false)
                .Subscribe(_ =>
                {
                    // Integer Random.Range excludes the upper bound, so rand is 1–99. Values 1–19
                    // (19 of them) play a one-shot motion, 20–79 (60) random-walk, and 80–99 (20)
                    // try an item's animation point.
                    int rand = UnityEngine.Random.Range(1, 100);
                    // Takes the lock at once so no second action starts next frame. The motion's
                    // completion callback releases it, a walk releases it right after starting,
                    // and a successful TapPlay leaves it set.
                    SingletonMonoBehaviour<PlayerManager>.Instance.idlingMotionStop = true;
                    sorting.isStopSorting = false;

                    if (rand < 20)
                    {
                        // インタラクティブじゃないモーションが再生されたら中断
                        SingletonMonoBehaviour<RendouItemManager>.Instance.TryCancelRendouMotionStart();
                        // マネキンをランダムで一回動作させる
                        SingletonMonoBehaviour<PlayerManager>.Instance.PlayIdlingMotionOnce(this.manekinController,
                            () => { SingletonMonoBehaviour<PlayerManager>.Instance.idlingMotionStop = false; }, true, false);
                    }
                    else if (20 <= rand && rand < 80)
                    {
                        // インタラクティブじゃないモーションが再生されたら中断
                        SingletonMonoBehaviour<RendouItemManager>.Instance.TryCancelRendouMotionStart();
                        // マネキンをランダムな位置に移動させる
                        gridWalk.RandomWalk(RANDOM_WALK_RANGE);
                        SingletonMonoBehaviour<PlayerManager>.Instance.idlingMotionStop = false;
                    }
                    else if (80 <= rand && rand < 100)
                    {
                        // 近くのアイテムのAnimationPointを再生させる
                        if (animationItemList.IsNullOrEmpty())
                        {
                            // With no rendou items collected, falls back to a random walk.
                            gridWalk.RandomWalk(RANDOM_WALK_RANGE);
                            SingletonMonoBehaviour<PlayerManager>.Instance.idlingMotionStop = false;
                        }
                        else
                        {
                            // Picks a random rendou item and finds the AnimationPoint under its
                            // PolygonCollider2D child. The point's start position is then
                            // converted to an isometric grid point to check reachability.
                            var gridItem = animationItemList.GetRandom();
                            var gridItemController = ColomeUtil.GetGridItemController(gridItem);
                            var collider = gridItemController.GetComponentInChildren<PolygonCollider2D>();
                            var animationPoint = collider.gameObject.GetComponentInChildren<AnimationPoint>();
                            var warpIsoPosition =
                                IsometricUtil.WorldToIsometricPoint(animationPoint.GetStartPos(), 0);

                            bool canMove = gridWalk.CanMove(warpIsoPosition);

                            // Plays only if the point is reachable and the loop has run longer
                            // than dontMoveTime; otherwise the lock is released and nothing
                            // happens this round.
                            if (canMove && dontMoveToRendouItemTime > dontMoveTime)
                            {
                                SingletonMonoBehaviour<RendouItemManager>.Instance.TapPlay(animationPoint);
                                // TapPlay で止めているので止めない
                            }
                            else
                            {
                                SingletonMonoBehaviour<PlayerManager>.Instance.idlingMotionStop = false;
                            }
                        }
                    }

                    // Reset after every action, so the next one needs another full 3 s without the
                    // button held.
                    currentIdleSecond = 0f;
                }).AddTo(this);
        }
    }
}
