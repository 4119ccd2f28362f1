/*
 * Drives another player's avatar standing in a room they host, once a server id is known.
 * Initialize requests an avatar controller, retrying on error; its callback sets up walking, an
 * overhead anchor, a name label and the list of interactive furniture, then starts the idle loop
 * and tap handling. The idle loop waits for the external isCompleteHostAction flag, then
 * repeatedly picks a random action. It coordinates with that action through the shared
 * isInIdlingMotion and stop flags. The message plate and greeting balloon are created on demand
 * and removed when their off flags are set to true.
 */
using Selririx.Framework;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Controllers.Quest;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

namespace Selririx.Pocoran.Controllers
{
    /// <summary>
    /// この並びに誰か立ってる動作も含める.
    /// </summary>
    public class OtherRoomHostPlayer : CustomMonoBehaviour
    {
        /// <summary>
        /// Needs the avatar before it can walk, so it is initialized inside the avatar-ready
        /// callback.
        /// </summary>
        public GridWalkController gridWalkController;
        public OtherPlayerProfilePopup otherProfilePopup;
        /// <summary>
        /// 並びの情報
        /// </summary>
        public List<UserRoom> userRoomList;

        /// <summary>
        /// Supplies the hosting message text shown by CreateMessagePlate.
        /// </summary>
        public OtherUserInformation hostUserInfomation;
        /// <summary>
        /// 動作は完了したのか？
        /// </summary>
        [HideInInspector]
        public bool isCompleteHostAction;
        /// <summary>
        /// 吹き出しは非表示か？
        /// </summary>
        [HideInInspector]
        public bool isMessagePlateOff;
        /// <summary>
        /// Setting this to true destroys the greeting balloon and stops it following the overhead
        /// anchor.
        /// </summary>
        [HideInInspector]
        public bool isGreetingBalloonOff;

        /// <summary>
        /// Raised with the user id reported by the profile popup's own onBlock event.
        /// </summary>
        public event Action<long> onBlock;

        /// <summary>
        /// このキャラから独自に作る子要素
        /// </summary>
        private GameObject overhead;
        /// <summary>
        /// MessagePlate生成のため
        /// </summary>
        private WorldPlayerNameController nameController;

        /// <summary>
        /// Identifies whose avatar this is; the tap handler compares it to decide which instance
        /// opens the popup.
        /// </summary>
        private long userId;
        /// <summary>
        /// Null until the avatar request succeeds, so the idle loop and walking depend on that
        /// callback having run.
        /// </summary>
        public ManekinController manekin;
        /// <summary>
        /// Rendou items of the room that are neither doors nor walls, used as idle destinations.
        /// </summary>
        private List<GridItem> animationItemList;

        /// <summary>
        /// 待機行動中
        /// </summary>
        public bool isInIdlingMotion;

        /// <summary>
        /// While true, the idle loop blocks before choosing its next action.
        /// </summary>
        public bool stop;

        /// <summary>
        /// Captured once in Initialize; tap handling and the profile popup only act while it is
        /// idle.
        /// </summary>
        private PlayMakerFSM fsm;

        public void Initialize(long userId)
        {
            this.userId = userId;
            fsm = ColomeUtil.GetCurrentBrainFsm();
            // The error callback calls Initialize again with the same id, so a failed request is
            // retried without limit or delay.
            SingletonMonoBehaviour<Manager.OtherManekinManager>.Instance.EntryRemoveByIndex(userId, transform, manekinController =>
            {
                manekin = manekinController;
                // Moves the avatar mesh onto the "contents_high" sorting layer.
                manekinController.MeshRenderer.sortingLayerName = "contents_high";

                // Waits one frame so the avatar's initial animation is known; if it is still
                // "Stop", it is switched to standing.
                CoroutineCommon.WaitForOneFrame(
                     () =>
                     {
                         if (manekin.Manekin.AnimationName == "Stop")
                         {
                             manekin.AnimationController.Stand();
                         }
                     }
                    );

                gridWalkController.Initialize(manekin);
                // Anchor placed 2.9 units above this object; the message plate is parented to it
                // and the greeting balloon tracks its position, so both must be created after this
                // callback has run.
                overhead = new GameObject("overhead");
                overhead.transform.SetParent(gameObject.transform);
                overhead.gameObject.transform.localPosition = new Vector3(0.0f, 2.9f, 0.0f);

                //animation Item create
                animationItemList = new List<GridItem>();
                foreach (var model in userRoomList)
                {
                    // Example: a Rendou item that is also a wall is skipped, so only free-standing
                    // interactive items become idle targets.
                    if (model.GetMaster().IsRendouItem() && !model.GetMaster().IsDoor() && !model.GetMaster().IsWall())
                    {
                        animationItemList.Add(model);
                    }
                }

                // Profile errors are ignored, which leaves the avatar without a name label or
                // friend marker.
                SingletonMonoBehaviour<OtherUserDataManager>.Instance.Get(userId,
               profile =>
               {
                   if (!profile.IsFriend)
                   {
                       // The marker is added only for users who are not friends.
                       overhead.AddComponent<NaviComponent>().SetTargetId("other_not_friend");
                   }

                   nameController = SingletonMonoBehaviour<PlayerBalloonManager>.Instance.CreatePlayerName(profile.userProfile.name, profile.IsFriend, gridWalkController.pivot);

               },
               error =>
               {

               });
                // Runs right after the profile request is issued, without waiting for its reply.
                RegisterRoomHostBehaviour();
            }, error =>
            {
                Initialize(userId);
            }, 1, null, false, true);
        }

        /// <summary>
        /// 待機行動とタップ時のプロフィール表示を登録する
        /// </summary>
        private void RegisterRoomHostBehaviour()
        {
            // Idling starts now but does nothing until isCompleteHostAction becomes true.
            StartCoroutine(InnerIdlingMotion(userId));

            //親TouchTargetをタップしたら、親オブジェクトのプレイヤー情報を取得する
            this.UpdateAsObservable()
            .Where(_ => IdleTaskManager.IsEmpty() && fsm != null && fsm.IsIdle() && Input.GetMouseButtonDown(0))
            .Subscribe(_ =>
            {
                // Every instance runs this on each click, so the hit test below keeps only
                // colliders named "TouchTarget" belonging to this same user.
                var pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                var touchTargets = Physics2D.OverlapPointAll(pos);
                foreach (var collider in touchTargets)
                {
                    if (!collider) continue;
                    var hit = collider.transform.gameObject;
                    if (!hit.name.Equals("TouchTarget")) continue;
                    var other = hit.GetComponentInParent<OtherRoomHostPlayer>();
                    if (other != null)
                    {
                        if (other.userId == userId)
                        {
                            // Overlapping targets of one user can call this more than once; the
                            // idle check inside it lets only the first call through.
                            ShowProfilePopup();
                        }
                    }
                }
            });
        }


        /// <summary>
        /// messagePlateを作る
        /// </summary>
        public void CreateMessagePlate()
        {
            // The plate receives a visibility predicate, so it hides while isMessagePlateOff is
            // true.
            var obj = SingletonMonoBehaviour<PlayerBalloonManager>.Instance.CreateMessagePlate(hostUserInfomation.userProfile.hostingMessage, overhead.transform, () => !isMessagePlateOff);

            // Fires once when the flag turns true. AddTo ties the subscription to the plate, so it
            // ends if the plate is destroyed first.
            this.UpdateAsObservable()
                .Where(_ => isMessagePlateOff == true)
                 .FirstOrDefault()
                 .Subscribe(_ =>
                 {
                     if (obj != null)
                     {
                         obj.Destroy();
                     }
                 })
                 .AddTo(obj.gameObject);
        }

        /// <summary>
        /// Greetingを作る.
        /// </summary>
        public void CreateGreetingBalloon(Action onGreetingAction)
        {
            // The balloon is created without a parent and is positioned each time the overhead
            // anchor moves.
            var balloonController = SingletonMonoBehaviour<PlayerBalloonManager>.Instance.CreateGreetingBalloon(null);

            //挨拶行動完了できるまで待って、挨拶する
            balloonController.OnTapBalloonObservable
            .ThrottleFrame(5)
            .Where(_ => IdleTaskManager.IsEmpty() && ColomeUtil.GetCurrentBrainFsm().IsIdle())
            .Subscribe(_ =>
            {
                //友達申請行動の開始
                onGreetingAction();
                balloonController.Destroy();
            }).AddTo(balloonController.gameObject);

            // Follows the anchor only while the balloon is on, and stops when the balloon object
            // is destroyed.
            this.overhead
                .ObserveEveryValueChanged(t => t.transform.position)
                .Where(_ => isGreetingBalloonOff == false)
                .TakeUntilDestroy(balloonController.gameObject)
                .Subscribe(p =>
                {
                    balloonController.SetPosition(p);
                }).AddTo(balloonController.gameObject);

            //グリーティング挨拶が未完了の中
            this.UpdateAsObservable().Where(_ => { bool flag = true; return isGreetingBalloonOff == flag; })
                .FirstOrDefault()
                .Subscribe(_ =>
                {
                    balloonController.Destroy();
                })
                .AddTo(balloonController.gameObject);
        }

        /// <summary>
        /// 他プレイヤーのプロフィール見える
        /// </summary>
        private void ShowProfilePopup()
        {
            // Opens the popup only when no popup of this type exists and the state machine is
            // idle, which prevents duplicate popups.
            if (fsm != null && fsm.IsIdle())
            {
                var controller = FindObjectOfType<OtherPlayerProfilePopup>();
                if (controller == null)
                {
                    // The brain goes busy before the popup opens; busyAction, handed to the popup,
                    // returns it to idle.
                    fsm.GoBusy();
                    Action busyAction = () =>
                   {
                       if (fsm != null)
                       {
                           fsm.GoIdle();
                       }
                   };
                    //シングルトンに変更(既に開いていたら開かない為)
                    OtherPlayerProfilePopup popup = SingletonMonoBehaviour<PopupManager>.Instance.CreateOnUIOverlay<OtherPlayerProfilePopup>(this.otherProfilePopup);
                    popup.onBlock += (id) =>
                    {
                        if (onBlock != null)
                        {
                            onBlock(id);
                        }
                    };
                    popup.SetInfo(userId, busyAction);
                }
            }
        }

        /// <summary>
        /// ホスト行動のアニメーション待機中
        /// </summary>
        /// <returns>The idling motion.</returns>
        /// <param name="userId">User identifier.</param>
        private IEnumerator InnerIdlingMotion(long userId)
        {
            // Polls once per frame until the host action is marked complete from outside.
            while (!isCompleteHostAction)
            {
                yield return null;
            }

            while (true)
            {
                //停止中でもなく待機中でもなくてホスト動作も完了している
                System.Func<bool> waitAction = () => !stop && !isInIdlingMotion;
                // Blocks while stopped or while a previous action still holds isInIdlingMotion.
                yield return new WaitUntil(waitAction);

                // Claims the motion slot; every branch below releases it, either at once or from a
                // completion callback.
                isInIdlingMotion = true;
                // The integer overload excludes 100, giving 1 to 99. Values 1–19 play an idle
                // motion, 20–79 walk randomly and 80–99 use a Rendou item, for example 85 goes to
                // the item branch.
                int randomValue = UnityEngine.Random.Range(1, 100);

                // Assumes a ManekinSorting component on this object and turns its sorting back on
                // before each action.
                ManekinSorting sorting = base.gameObject.GetComponent<ManekinSorting>();
                sorting.isStopSorting = false;

                //20%くらい特殊動作
                if (randomValue < 20)
                {
                    Action a = () =>
                   {
                       isInIdlingMotion = false;
                   };
                    SingletonMonoBehaviour<Managers.PlayerManager>
                        .Instance.PlayIdlingMotionOnce(manekin, a, true, false, false);

                }


                //60% ランダムに動く
                else if (20 <= randomValue && randomValue < 80)
                {
                    //close to pivot
                    gridWalkController.RandomWalk(5);
                    // Released immediately after the walk is requested, so the next choice can
                    // start after the 3 second pause.
                    isInIdlingMotion = false;

                }
                //レンドウアイテムの前に行き、動作を待つ
                else if (80 <= randomValue && randomValue < 100)
                {
                    //現在なし
                    if (animationItemList.IsNullOrEmpty())
                    {
                        gridWalkController.RandomWalk(5);
                        // Without any Rendou items, the item branch falls back to a random walk.
                        isInIdlingMotion = false;
                    }
                    else
                    {
                        // Resolves the item's scene controller, then the AnimationPoint under its
                        // polygon collider, whose start position, converted to isometric grid
                        // coordinates, is the walk target.
                        var targetItem = animationItemList.GetRandom();

                        var gc = ColomeUtil.GetGridItemController(targetItem);

                        var collider = gc.GetComponentInChildren<PolygonCollider2D>();
                        var ap = collider.gameObject.GetComponentInChildren<AnimationPoint>();
                        var startPos = IsometricUtil.WorldToIsometricPoint(ap.GetStartPos(), 0);

                        var move = gridWalkController.CanMove(startPos);
                        if (move)
                        {
                            gridWalkController.GoTo(startPos);

                        }
                        else
                        {
                            // An unreachable start position releases the slot at once and plays
                            // nothing.
                            isInIdlingMotion = false;
                        }
                        //予め到着判定する箇所に近づく {TargetItemController}
                        gridWalkController.OnMoveEndAsObservable.Where(a => move).FirstOrDefault().Subscribe(a =>
                        {
                            // Runs when the item interaction starts. If an animation played, the
                            // walker's sk is reset; then the avatar stands, the slot is released
                            // and the interaction is cancelled again.
                            Action<bool> onStartAction = (animPlay) =>
                            {
                                if (animPlay)
                                {
                                    gridWalkController.sk.Reset();
                                }
                                manekin.TextureController.AnimationController.Stand();
                                isInIdlingMotion = false;

                                RendouItemManager.Instance.Cancel(ap, gridWalkController);
                            };
                            RendouItemManager.Instance.Play(ap, gridWalkController, false, onStartAction);
                        });
                    }
                }

                //3秒待つ
                yield return new WaitForSeconds(3.0f);
            }
        }
        /// <summary>
        /// Marking the motion as active as well as stopped keeps the idle loop waiting.
        /// </summary>
        public void StopPlayer()
        {
            isInIdlingMotion = true;
            stop = true;
            gridWalkController.isMoving = false;
        }
        /// <summary>
        /// Clears both flags so the idle loop can choose a new action on its next pass.
        /// </summary>
        public void StartPlayer()
        {
            isInIdlingMotion = false;
            stop = false;
            gridWalkController.isMoving = false;
        }
    }
}
