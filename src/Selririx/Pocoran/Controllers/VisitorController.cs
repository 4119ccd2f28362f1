/*
 * Runs one visiting character in the world scene. Initialize may wait on a condition, then
 * requests the visitor's manekin and, one frame after it arrives, sets up the walker, an overhead
 * anchor and, if visible, click handling and the idle loop. VisitAction plays the arrival: it
 * waits for that setup, sends a visit confirmation, plays the "Visit" animation, and hands out
 * status points, commodities and gifts from the response before idle behaviour is unlocked. The
 * idle loop repeatedly picks a one-shot idle motion, a random walk, or a walk to a rendou item to
 * watch its animation, using isInIdlingMotion as its guard. Clicking the visitor opens a profile
 * popup whose block event is relayed through onBlock.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Selririx.Framework;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controller.Gift;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Model.Gift;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Utils;
using UniRx;
using UniRx.Triggers;

namespace Selririx.Pocoran.Controllers {
    /// <summary>
    /// 来店者クラス
    /// </summary>
    public class VisitorController : CustomMonoBehaviour {
        /// <summary>
        /// Click hits count only when the hit GameObject has exactly this name.
        /// </summary>
        public const string ColiderObjectName = "TouchTarget";
        /// <summary>
        /// InnerVisitAction waits this many seconds before the gift popup whenever status points or
        /// commodities were also gained.
        /// </summary>
        const float GiftGaineDelayTime = 1.3f;

        public ManekinController manekin;
        public GridWalkController gridWalkController;
        public OtherPlayerProfilePopup otherProfilePopup;
        public BoxCollider2D touchTarget;
        /// <summary>
        /// IdlingMotion polls this every frame before its loop starts, and InnerVisitAction sets it
        /// at the end of the visit sequence.
        /// </summary>
        public bool canStartIdlingMotion = false;

        [HideInInspector]
        public UserVisit model;
        private SkeletonAnimation sk;//スキンアニメーション
        private GameObject overhead;//頭上用の親オブジェクト
        public WorldPlayerNameController NameController {get{return nameController;}}
        private WorldPlayerNameController nameController;
        /// <summary>
        /// Set inside the one-frame-delayed manekin callback, and InnerVisitAction spins on it
        /// before touching manekin or overhead.
        /// </summary>
        private bool isManekinInitComplete = false;
        /// <summary>
        /// Set at the end of the visit sequence; both the message plate's visibility predicate and
        /// its destroy subscription read it.
        /// </summary>
        private bool isMessagePlateOff = false;

        /// <summary>
        /// Each idle round waits for this to be false, sets it to true, and the chosen action or
        /// its completion callback clears it again.
        /// </summary>
        public bool isInIdlingMotion = false;// 待機モーション中か
        private List<GridItem> animationItemList;
        private PlayMakerFSM fsm;
        private VisitorGroupController visitorGroupController;
        private GameObject giftPopup;

        // 「お仲間さん」のモヤを表示するかどうか
        public bool isManekinVisibled
        {
            get { return _isManekinVisibled; }
            private set { _isManekinVisibled = value; }
        }
        bool _isManekinVisibled = true;


        /// <summary>
        /// 初期化
        /// </summary>
        public void Initialize(UserVisit model, int removeUserId=-1, Func<bool> waitFunc = null, VisitorGroupController groupController = null, bool isManekinVisibled = true) {
            // Stored first because the coroutine, the name lookup and the delayed setup all read
            // this flag later.
            this.isManekinVisibled = isManekinVisibled;

            fsm = ColomeUtil.GetCurrentBrainFsm();
            StartCoroutine(InnerInit(model, removeUserId, waitFunc, groupController));

            // The name plate is created asynchronously when the other user's data arrives, and the
            // null checks skip creation if this object was destroyed in the meantime.
            SingletonMonoBehaviour<OtherUserDataManager>.Instance.Get (model.visitorId, info => {
                if(gameObject != null && this != null) {
                    nameController = SingletonMonoBehaviour<PlayerBalloonManager>.Instance.CreatePlayerName(info.userProfile.name, info.IsFriend, gridWalkController.pivot);
                    nameController.gameObject.SetActive(this.isManekinVisibled);
                }
            }, Debug.LogException);

            // The click handler reads isVisibleVisitors from this controller, so a group
            // controller is expected whenever clicks can occur.
            visitorGroupController = groupController;
        }

        /// <summary>
        /// 「お仲間さん」のモヤの可視状態を変更する
        /// </summary>
        public void SetManekinVisibility(bool isVisible)
        {
            Debug.Log("SetManekinVisibility: " + isVisible);
            // Hiding only moves the renderer to the "background" sorting layer, and showing moves
            // it to "contents_high". The renderer itself is not disabled.
            if (manekin != null && manekin.MeshRenderer != null) {
                manekin.MeshRenderer.sortingLayerName = isVisible ? "contents_high" : "background";
            }

            if (nameController != null) {
                nameController.gameObject.SetActive(isVisible);
            }

            // Stored so that later setup steps, such as name plate creation and the
            // RegisterVisitorBehaviour check, follow the latest value.
            isManekinVisibled = isVisible;
        }



        IEnumerator InnerInit(UserVisit model, int removeUserId = -1, Func<bool> waitFunc = null, VisitorGroupController groupController = null) {


            //外部から条件をうけて、待ち
            if (waitFunc != null) {
                // Polled once per frame, so waitFunc must eventually return false or
                // initialization never continues.
                while(waitFunc()) {
                    yield return null;
                }
            }

            this.model = model;

            // Requests this visitor's manekin parented to this transform. On error, Initialize is
            // rerun with the same arguments, which starts another InnerInit and another name
            // lookup.
            SingletonMonoBehaviour<OtherManekinManager>.Instance.EntryRemoveByUserId (model.visitorId,
                                                                                          transform,
                                                                                          manekin => {
                /******************************************/
                /*** 取得したデータ(Manekin)の格納と反映 ***/
                /******************************************/
                this.manekin = manekin;
                // Applies the stored visibility to the new manekin's sorting layer and to the name
                // plate, if that already exists.
                SetManekinVisibility(this.isManekinVisibled);

                // Observable.NextFrame()だと, Update順番によっては程定数分来店者の生成が遅れるタイミングが発生して, それを回避するためのWorkaround
                Observable.TimerFrame(1).Subscribe(_ => {
                    /**********************/
                    /*** 各値格納や 準備 ***/
                    /**********************/
                    manekin.AnimationController.Stand();
                    // Set before the rest of this callback runs. A waiting InnerVisitAction
                    // resumes on a later frame, so overhead exists by then.
                    isManekinInitComplete = true;
                    sk = manekin.Manekin;

                    RendererUtil.ReSetAlpha(manekin.MeshRenderer);

                    // The walker must hold the manekin before any RandomWalk, GoTo or CanMove
                    // call.
                    gridWalkController.Initialize(manekin);

                    overhead = new GameObject("overhead");
                    overhead.transform.SetParent(gameObject.transform);
                    // Anchor 2.9 units above the visitor that CreateMessagePlate parents the plate
                    // to.
                    overhead.transform.localPosition = new Vector3(0, 2.9f, 0);

                    // Hidden visitors get no click handler or idle loop here, while
                    // InnerVisitAction registers them unconditionally.
                    if (isManekinVisibled) {
                        RegisterVisitorBehaviour();
                    }
                }).AddTo(gameObject);
            }, error => {
                this.Initialize(model, removeUserId, waitFunc, groupController, isManekinVisibled);
            }, removeUserId);

            // Runs right after the request call and does not wait for the manekin callback.
            animationItemList = new List<GridItem>();
            var gridItemControllers = ColomeUtil.GetGridItemList();
            foreach (var gc in gridItemControllers) {
                // Only items whose master reports IsRendouItem become targets for the idle loop.
                if (gc.gridItem.GetMaster().IsRendouItem()) {
                    animationItemList.Add(gc.gridItem);
                }
            }
        }

        void RegisterVisitorBehaviour() {
            StartCoroutine(IdlingMotion());

            // A click is processed only when the idle task queue is empty, the brain FSM is idle,
            // the left button went down this frame and no popup cover is showing.
            this.UpdateAsObservable ()
                .Where (_ => IdleTaskManager.IsEmpty() &&
                        fsm != null && 
                        fsm.IsIdle() && 
                        Input.GetMouseButtonDown(0) && 
                        !PopupCover.Instance.IsShow)
                .Subscribe (_ => {

                //クリック座標
                var mousePosition = Camera.main.ScreenToWorldPoint (Input.mousePosition);

                // Every 2D collider under the click point is examined, not only the topmost one.
                var colliders = Physics2D.OverlapPointAll (mousePosition);

                foreach (var hit in colliders) {
                    if (hit) {
                        GameObject go = hit.transform.gameObject;

                        //ゲームオブジェクトの判定
                        if (ColiderObjectName.Equals (go.name) && visitorGroupController.isVisibleVisitors) {
                            VisitorController vc = go.GetComponentInParent<VisitorController>();

                            // Every visitor runs its own handler, so each one reacts only to a hit
                            // whose parent controller has its own visitorId.
                            if (vc != null && vc.model.visitorId == model.visitorId) {
                                ShowProfilePopup();
                            }
                        }
                    }
                }
                    
            });
        }

        IEnumerator IdlingMotion() {
            while (!canStartIdlingMotion) {
                yield return null;
            }

            if (manekin == null) {
                yield return new WaitUntil(() => manekin != null);
            }

            RendererUtil.ReSetAlpha(manekin.MeshRenderer);

            //歩き中は待機モーションを行わない
            if (gridWalkController.isMoving) {
                // This waits a single frame, and the loop starts afterwards whether or not the
                // walk has ended.
                yield return null;
            }

            while (true) {
                // A new round starts only after the previous action has cleared the flag.
                yield return new WaitUntil(() => !isInIdlingMotion);

                if (gameObject == null) {
                    yield break;
                }

                isInIdlingMotion = true;

                // 待機モーションのランダム化用
                // 「1」以上「100」未満の整数から，1つ値を抽出し，整数型の値で返します．
                int randomValue = UnityEngine.Random.Range(1, 100);

                //マネキンのソーティングレイヤーを奥に設定する
                ManekinSorting sorting = gameObject.GetComponent<ManekinSorting>();
                // GetComponent returns null if ManekinSorting is missing, and this assignment
                // would then throw.
                sorting.isStopSorting = false;

                //立ち止まる
                if (randomValue < 20) {
                    // The flag is cleared only when the one-shot motion finishes, so the loop
                    // waits for the whole animation.
                    Action onAnimationComplete = delegate {
                        isInIdlingMotion = false;
                    };
                    SingletonMonoBehaviour<PlayerManager>.Instance.PlayIdlingMotionOnce(manekin, onAnimationComplete);

                    //ランダム歩行
                } else if (20 <= randomValue && randomValue < 80) {
                    gridWalkController.RandomWalk();
                    // The flag is cleared at once, so the walk continues while the 3-second pause
                    // paces the next round.
                    isInIdlingMotion = false;
                
                    //レンドウに向かって歩いて行って, ソレを鑑賞する
                } else if (80 <= randomValue && randomValue < 100) {
                    if (animationItemList.IsNullOrEmpty()) {
                        //レンドウアイテム画像が1つも無い場合は, ただランダム歩行をする.
                        gridWalkController.RandomWalk();
                        isInIdlingMotion = false;
                    } else {
                        //targetメソッドはピン止めされた順番に取得が行われるため
                        var targetItem = animationItemList.GetRandom ();

                        //本来は, GridItemControllerからアニメーションさせたいアイテムのコントローラーを取得して、
                        //GridItemController.GetAnimationPointController() でAnimationPointControllerを取得するのだが、
                        //GetAnimationPointController()は複数個AnimationPointControllerがあるとき挙動がバグってしまう。
                        //肝心の例のアニメーション(Koukou_Leg_Up)については、他に影響するオブジェクトがないのでこのままで
                        var gc = ColomeUtil.GetGridItemController(targetItem);
                        // The animation point is taken from the first PolygonCollider2D under the
                        // item's controller.
                        var collider = gc.GetComponentInChildren<PolygonCollider2D> ();
                        var ap = collider.gameObject.GetComponentInChildren<AnimationPoint>();

                        // The point's start position is converted to isometric grid coordinates at
                        // height 0 and then checked for reachability.
                        var startPos = IsometricUtil.WorldToIsometricPoint(ap.GetStartPos(), 0);
                        var canMove = gridWalkController.CanMove(startPos);

                        // Both branches clear the flag immediately, so the next round can begin
                        // while the walk toward the item is still in progress.
                        if (canMove) {
                            gridWalkController.GoTo(startPos);
                            isInIdlingMotion = false;
                        } else {
                            isInIdlingMotion = false;
                        }

                        // Only the first move-end event is used, and the filter blocks it when the
                        // item was unreachable. After the item's animation, the skeleton is reset
                        // if it played, the manekin stands, and the item is cancelled.
                        gridWalkController.OnMoveEndAsObservable.Where (_ => canMove).FirstOrDefault ().Subscribe (_ => {
                            Action<bool> onAnimationComplete = delegate(bool animPlay) {
                                if (animPlay) {
                                    gridWalkController.sk.Reset ();
                                }
                                manekin.TextureController.AnimationController.Stand ();

                                isInIdlingMotion = false;

                                // レンドウアイテムの鑑賞アニメーション終了時, またランダム歩行状態に戻る
                                SingletonMonoBehaviour<RendouItemManager>.Instance.Cancel(ap, gridWalkController);
                            };

                            SingletonMonoBehaviour<RendouItemManager>.Instance.Play(ap, gridWalkController, false, onAnimationComplete);
                        }).AddTo(gameObject);
                    }
                }

                // Fixed pause after each choice before the next round begins.
                yield return new WaitForSeconds(3);
            }
        }

        /// <summary>
        /// 来店アクション
        /// </summary>
        /// <param name="onComplete">対象ユーザが収集してくれたコロンがもらえました 等のメッセージを出す処理</param>
        public void VisitAction(System.Action onComplete) {
            StartCoroutine(InnerVisitAction(onComplete));
        }

        /// <summary>
        /// The visit sequence: wait for init, confirm the visit, animate, grant rewards, then
        /// unlock idle behaviour.
        /// </summary>
        IEnumerator InnerVisitAction(Action onComplete) {
            //来店者初期化の完了を待つ
            while (!isManekinInitComplete) {
                yield return null;
            }

            /******************************/
            /*** あなたのホストに来たよ ***/
            /******************************/
            UserActivityResponse response = null;

            var visitConfirmDao = new UserVisitConfirmDao();
            // The confirmation is sent before the animation starts. Its callback only stores the
            // response, which is awaited later.
            visitConfirmDao.RequestVisitConfirm(model.visitorId, (res) => response = res);

            RendererUtil.ReSetAlpha(manekin.MeshRenderer);
            // Requires overhead, which was created in the same callback that set
            // isManekinInitComplete.
            CreateMessagePlate();

            /*******************/
            /*** その他アニメーション ***/
            /*******************/
            bool isCompleteAnimation = false;
            manekin.TextureController.AnimationController.SetAnimation("Visit", 0, false, () => isCompleteAnimation = true);

            var stopWatch = new System.Diagnostics.Stopwatch();
            stopWatch.Start();
            // Waits for the animation, capped at about 3 s. If it completes at 1200 ms, the
            // coroutine resumes then; if it never completes, it resumes on the first frame after
            // 3000 ms.
            yield return new WaitUntil(()=> stopWatch.ElapsedMilliseconds <= 3000 ? isCompleteAnimation : true);

            // After the animation wait, this waits for the server response with no timeout.
            yield return new WaitUntil(() => response != null);

            // お土産やプレゼントの取得
            if (response.result != null) {
                float delay = 0;
                // Both gains run as separate statements, so each is always attempted. If either
                // returns true, gifts are delayed by 1.3 s; otherwise they show immediately.
                bool isStatusGained = GainStatus(response.result.statusGain);
                bool isDonateGained = GainDonate(response.result.obtainedCommodity);
                if (isStatusGained || isDonateGained) {
                    delay = GiftGaineDelayTime;
                }
                GainGift(response.result.obtainedGift, delay);
            }

            // Ends the message plate: its predicate turns false and its subscription destroys it.
            isMessagePlateOff = true;

            RegisterVisitorBehaviour();

            // Called before the 1.5 s pause, the random walk and the idle unlock.
            onComplete();

            // メッセージの後に移動するのを待つ
            yield return new WaitForSeconds(1.5f);

            gridWalkController.RandomWalk();
            // Releases the IdlingMotion loop, which has been polling this flag.
            canStartIdlingMotion = true;
        }

        /// <summary>
        /// メッセージプレート
        /// </summary>
        private void CreateMessagePlate() {
            //来訪者からのメッセージが空ならなにもしない
            if (model.visitorMessage.IsNullOrEmpty()) {
                // With no message, neither a plate nor a destroy subscription is created.
                return;
            }

            var messagePlateController = SingletonMonoBehaviour<PlayerBalloonManager>.Instance.CreateMessagePlate(model.visitorMessage, overhead.transform, () => !isMessagePlateOff);
            // Destroys the plate on the first frame isMessagePlateOff is true. The subscription
            // also ends if the plate is destroyed first.
            this.UpdateAsObservable().Where(_ => isMessagePlateOff).FirstOrDefault().TakeUntilDestroy(messagePlateController).Subscribe(_ => {
                if (messagePlateController != null) {
                    messagePlateController.Destroy();
                };
            });

        }

        /// <summary>
        /// ステータスポイントの獲得
        /// </summary>
        private bool GainStatus(StatusGain statusGain) {
            // The manager's return value is what decides whether the gift popup is delayed.
            return SingletonMonoBehaviour<CollectibleManager>.Instance.GetStatusGain(transform.position, statusGain);
        }

        /// <summary>
        /// お土産の獲得
        /// </summary>
        private bool GainDonate(List<OwnedCommodity> obtainedCommodity) {
            // Null or empty lists return false and start no coroutine.
            if (obtainedCommodity.IsNullOrEmpty()) {
                return false;
            }
            StartCoroutine(InnerGainDonate(obtainedCommodity));
            return true;
        }

        /// <summary>
        /// プレゼントの獲得
        /// </summary>
        private bool GainGift(List<ObtainedGift> obtainedGifts, float delay) {
            if (obtainedGifts.IsNullOrEmpty()) {
                return false;
            }
            // プレゼントが見つからない場合とか
            ApplicationMonoBehaviour<UserDataManager>.Instance.Invalidate();
            ApplicationMonoBehaviour<ServerMasterManager>.Instance.Invalidate();

            CoroutineCommon.WaitForSeconds(delay, ()=> {
                if(gameObject == null) {
                    return;
                }
                // The popup chain starts at index 0, unless this object was destroyed during the
                // delay.
                ShowGiftRecievedPopup(obtainedGifts, 0);
            });
            return true;
        }


        /// <summary>
        /// Popups are chained through showNextAction. With three gifts, index 0 closes to 1, 1
        /// closes to 2, and 2 closes with nothing further because 3 &lt; 3 is false. A failed user
        /// lookup logs the error and skips to the next index.
        /// </summary>
        private void ShowGiftRecievedPopup(List<ObtainedGift> obtainedGifts, int index) {
            Action showNextAction = () => {
                if(gameObject == null) {
                    return;
                }
                if(index+1 < obtainedGifts.Count) {
                    ShowGiftRecievedPopup(obtainedGifts, index+1);
                }
            };
            SingletonMonoBehaviour<OtherUserDataManager>.Instance.Get (model.visitorId, (otherUserInfo) => {
                if(gameObject == null) {
                    return;
                }
                ObtainedGiftPopup popup = ObtainedGiftPopup.ShowPopup(showNextAction);
                popup.SetAction(showNextAction);
                ObtainedGift obtainedGift = obtainedGifts[index];
                // This local model shadows the visitor model field for the rest of this callback.
                GiftItemModel model = new GiftItemModel (obtainedGift.itemId, 0, true);
                popup.SetInfo (model, otherUserInfo, obtainedGift.message);
                // Only the most recent popup is kept for cleanup on destroy.
                giftPopup = popup.gameObject;

            }, (error) => {
                Debug.LogError (error);
                showNextAction();
            });
        }

        IEnumerator InnerGainDonate(List<OwnedCommodity> obtainedCommodity) {
            // Each item is spawned 0.3 s apart, and the loop stops after index 9. With 14
            // commodities, only items 0 to 9 are spawned.
            for (int i = 0; i < obtainedCommodity.Count; i++) {
                SingletonMonoBehaviour<CollectibleManager>.Instance.GetItem<ItemModelAvailable>(transform.position, obtainedCommodity[i].itemId, obtainedCommodity[i].quantity);
                yield return new WaitForSeconds(0.3f);
                // NOTE: ここがハードコーディングになってまぁ
                if (i == 9) {
                    break;
                }
            }
        }

        /// <summary>
        /// プロフィールポップアップの表示
        /// </summary>
        private void ShowProfilePopup() {
            // Opens the popup only when the FSM is idle and no profile popup exists. The FSM stays
            // busy until the popup's close callback returns it to idle.
            if (fsm != null && fsm.IsIdle()) {
                OtherPlayerProfilePopup currentPopup = FindObjectOfType<OtherPlayerProfilePopup>();
                if (currentPopup == null) {
                    fsm.GoBusy();
                    Action onPopupClose = delegate {
                        if (fsm != null) {
                            fsm.GoIdle();
                        }
                    };
                    OtherPlayerProfilePopup popup = SingletonMonoBehaviour<PopupManager>.Instance.CreateOnUIOverlay<OtherPlayerProfilePopup>(otherProfilePopup);
                    // Relays the popup's block event to this controller's onBlock subscribers.
                    popup.onBlock += id => {
                        if (onBlock != null) {
                            onBlock(id);
                        }
                    };
                    popup.SetInfo(model.visitorId, onPopupClose);
                }
            }
        }

        //当たり判定を有効
        public void EnableTouch () {
            // Physics2D.OverlapPointAll does not return disabled colliders, so toggling this turns
            // profile clicks on this visitor on or off.
            touchTarget.enabled = true;
        }

        //当たり判定を無効
        public void DisableTouch () {
            touchTarget.enabled = false;
        }

        /// <summary>
        /// マネキン破棄(Viewから)
        /// </summary>
        public void Destroy(float t) {
            if (nameController != null) {
                nameController.Destroy();
            }
            // The visitor object is destroyed after t seconds, while the name plate and any gift
            // popup are removed immediately.
            GameObject.Destroy (gameObject, t);
            if (giftPopup != null) {
                GameObject.Destroy(giftPopup);
                giftPopup = null;
            }
        }

        /// <summary>
        /// Also removes the gift popup when this object is destroyed by a route other than
        /// Destroy(float).
        /// </summary>
        void OnDestroy() {
            if (giftPopup != null) {
                GameObject.Destroy(giftPopup);
                giftPopup = null;
            }
        }

        /// <summary>
        /// Raised with the id supplied by the profile popup's onBlock event.
        /// </summary>
        public event Action<long> onBlock;
    }
}
