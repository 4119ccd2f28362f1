/*
 * Plays the queue of unconfirmed visitors at the room's door. Initialize finds the door and starts
 * InnerInit, which downloads the visits. With none, it hides the visit icon and calls
 * onVisitorFinishAction; otherwise it shows the icon, rings the interphone and queues a tutorial
 * check with IdleTaskManager. A tap moves the camera to the door, then opens it, lets the head
 * visitor act, closes it and removes that visit from the shared userVisits list. When the list
 * empties, onVisitorFinishAction runs; otherwise ReplayInterphone shows the icon again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Selririx.Framework;
using Selririx.Pocoran.Brains;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Utils;
using UniRx;
using UnityEngine;
using Spine;
using Selririx.Pocoran.Triggers;

namespace Selririx.Pocoran.Controllers
{
    public class UserVisitGroupController : CustomMonoBehaviour
    {
        public SpriteRenderer visitIcon;
        public Collider2D iconCollider;
        public VisitorGroupController visitorGroupControllers;
        public SoundManager interphone;

        public void Initialize(Action onVisitorFinishAction)
        {
            // Without a door nothing is started, so onVisitorFinishAction is not called in that
            // case.
            this.door = SingletonMonoBehaviour<RoomBrain>.Instance.interiorGroupController.door;
            if (this.door == null)
                return;

            StartCoroutine(InnerInit(onVisitorFinishAction));
        }

        List<UserVisit> userVisits;
        InteriorController door;

        IEnumerator InnerInit(Action onVisitorFinishAction)
        {
            bool isReadyUserVisit = false;
            userVisits = new List<UserVisit>();
            var dao = new UserVisitDao();
            // The callback sets isReadyUserVisit, which the WaitUntil below polls each frame, so
            // the coroutine resumes only after the download callback has run.
            dao.GetUnconfirmedVisitor(data =>
            {
                userVisits.AddRange(data);
                isReadyUserVisit = true;
            });

            yield return new WaitUntil(() => isReadyUserVisit);

            // An empty result hides the icon by both deactivating its GameObject and disabling the
            // renderer, then reports completion at once.
            if (0 >= userVisits.Count)
            {
                this.visitIcon.gameObject.SetActive(false);
                this.visitIcon.enabled = false;
                onVisitorFinishAction();
                yield break;
            }
            this.visitIcon.gameObject.SetActive(true);
            this.visitIcon.enabled = true;

            if (interphone != null)
            {
                var iInterphone = Instantiate(this.interphone);
                iInterphone.Play();
                iInterphone.DestroyOnFinish();
            }

            bool isFinished = false;
            // isFinished is set by either the success or the error callback of
            // MomentaryStoryCheck, and the second delegate hands it to the manager as the
            // completion test.
            IdleTaskManager.AddAction(() => {
                //訪問者調査はプレイヤー操作不可にする
                TutorialStoryManager.Instance.IsUserVisit = true;
                TutorialStoryManager.Instance.MomentaryStoryCheck(() => {
                    isFinished = true;
                }, e =>
                {
                    isFinished = true;
                }, false);
                TutorialStoryManager.Instance.IsUserVisit = false;
            }, () =>
            {
                return isFinished;
            }, IdleTaskManager.Priority.Momentary);

            // Without a collider the icon cannot be tapped, so no visitor is played from here.
            if (iconCollider != null)
            {
                // Waits for the door's Spine skeleton to exist, since its open and close
                // animations frame each visit.
                yield return new WaitUntil(() => this.door.GetComponentInChildren<SkeletonAnimation>() != null);
                var doorSk = this.door.GetComponentInChildren<SkeletonAnimation>();
                // Taps emit the current queue length, and DistinctUntilChanged drops taps while
                // that count is unchanged, so tapping again during a visit does nothing until the
                // visit is removed. Publish().RefCount() shares one pointer subscription between
                // the camera handler and the visit handler.
                var visiterIconTapStream = this.iconCollider.OnPointerDownAsObservable()
                    .Where(_ => userVisits.Count > 0)
                    .Select(_ => userVisits.Count)
                    .DistinctUntilChanged()
                    .Publish()
                    .RefCount();

                // Visitors stand at the world point of the door tile's max corner at height 0.
                var doorMaxPos = door.gridTile.Max;
                var visitPos = IsometricUtil.IsometricToWorldPoint(new IsometricPosition(doorMaxPos.x, doorMaxPos.y, 0));

                visiterIconTapStream.Subscribe(_ =>
                {
                    SingletonMonoBehaviour<PlayerManager>.Instance.stop = true;
                    SingletonMonoBehaviour<CameraMoveManager>.Instance.PlayerCamera.Stop();
                    SingletonMonoBehaviour<CameraMoveManager>.Instance.MoveOnPlayer((Vector2)visitPos);
                });

                // The first visitor is created in advance so it is already waiting before the
                // first tap.
                var nextVistorController = this.visitorGroupControllers.Create(userVisits[0], visitPos);
                // Throttle emits once 0.5 seconds pass with no further emission, so the door opens
                // half a second after the camera starts moving.
                visiterIconTapStream
                    .Throttle(TimeSpan.FromSeconds(0.5f))
                    .Subscribe(index =>
                    {
                        //次のビジター出現
                        visitorGroupControllers.ExpelVisiterFromRange(2, 5, 1, 3, 8);

                        // vc is this tap's visitor; the next one is created from index 1 because
                        // the current visit is removed only when it ends.
                        var vc = nextVistorController;
                        if (1 < userVisits.Count)
                            nextVistorController = this.visitorGroupControllers.Create(userVisits[1], visitPos);
                        ColomeGAUtil.LogEventWithCustomDim(ColomeGAEvent.Category.Icon.ToString(), ColomeGAEvent.Action.Click.ToString(), "インターフォンタップ=>訪問者id：" + vc.model.visitorId);
                        // The visitor is shown and acts only after the open animation completes;
                        // when VisitAction ends, the door closes, the head visit is removed and
                        // the player is released.
                        doorSk.state.SetAnimation(0, "open", false).Complete += (state, trackIndex, loopCount) =>
                        {
                            vc.SetManekinVisibility(true);
                            vc.VisitAction(() => {
                                doorSk.state.SetAnimation(0, "close", false);
                                userVisits.RemoveRange(0, 1);
                                if (0 < userVisits.Count)
                                {
                                    StartCoroutine(ReplayInterphone());
                                }
                                else
                                {
                                    onVisitorFinishAction();
                                }
                                SingletonMonoBehaviour<PlayerManager>.Instance.stop = false;
                            });
                        };
                        this.visitIcon.gameObject.SetActive(false);
                    }).AddTo(this.gameObject);
            }
        }

        /// <summary>
        /// Waits one second, then shows the icon and plays the interphone again if one is set.
        /// </summary>
        IEnumerator ReplayInterphone()
        {
            yield return new WaitForSeconds(1.0f);
            this.visitIcon.gameObject.SetActive(true);
            if (interphone != null)
            {
                var iInterphone = Instantiate(this.interphone);
                iInterphone.Play();
                iInterphone.DestroyOnFinish();
            }
        }
    }
}
