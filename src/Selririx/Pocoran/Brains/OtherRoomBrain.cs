/*
 * Runs a visit to another user's room. Awake reads the host's id, territory, rooms, room settings,
 * profile and visit result from the current scene's parameters. EndOfInitialize builds the grid
 * and the host's furniture and character. EndOfReady then plays a scripted entrance: the door
 * opens, the visitor character appears and walks to the host, the door closes, and the visit's
 * status gain is shown before the activity buttons appear. Greeting, donating and watering are
 * started from those buttons and share the isGreeted and isDonated flags and the fsm busy/idle
 * state. Greeting and donating call server DAOs and set their flags only in success callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Selririx.Framework;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;
using Prime31;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using Action = System.Action;
using CameraMoveManager = Selririx.Pocoran.Managers.CameraMoveManager;

namespace Selririx.Pocoran.Brains
{
    public partial class OtherRoomBrain : BaseBrain<OtherRoomBrain>
    {
        public InteriorGroupController interiorGroupController;

        /// <summary>
        /// Read-only view of the host id that Awake copies from the scene parameters.
        /// </summary>
        public long RoomHostUserId
        {
            get { return roomHostUserId; }
        }

        public OtherRoomHostPlayer otherRoomHostPlayerPrefab;
        /// <summary>
        /// Set at runtime by EndOfInitialize from otherRoomHostPlayerPrefab, so it is hidden in the
        /// inspector.
        /// </summary>
        [HideInInspector]
        public OtherRoomHostPlayer otherRoomHostPlayer;
        public MyRoomPlayer myRoomPlayer;
        /// <summary>
        /// The visitor's own character, instantiated from myRoomPlayer inside VisitActivity; it is
        /// null before the entrance sequence reaches that point.
        /// </summary>
        public MyRoomPlayer myRoomPlayerInstanse;
        public ResourceGainCapacityMenu gainCapacityPrefab;
        /// <summary>
        /// Created only in InitActivityButtons, after the entrance finishes, so it is null until
        /// then and Greeting checks it before adding a greeting count.
        /// </summary>
        private ResourceGainCapacityMenu gainCapacity;
        public UILightButtonController btnLight;
        public RoomMenuePatrol btnPatrol;

        public Text nameplate;

        public Donate donatePrefab;
        public DonatePopup donatePopup;
        public Transform recieveDanate;
        public StampEntrance stampEntrance;

        /// <summary>
        /// Set true only in the GreetAtRoom success callback, so a failed request leaves greeting
        /// available.
        /// </summary>
        private bool isGreeted = false;
        /// <summary>
        /// Set true only in the donate success callback.
        /// </summary>
        private bool isDonated = false;
        /// <summary>
        /// Set by PlayGreeting; while false, a tap during the walk to the host cancels the walk.
        /// </summary>
        private bool isGreetingAnimationFinished = false;

        private Dictionary<string, object> sceneParams;
        private long roomHostUserId;
        private long territoryId;
        private OtherUserInformation otherUserInformation;
        private List<UserRoom> userRooms;
        private VisitResponse visitResponse;
        private List<UserRoomSetting> userRoomSettings;

        /// <summary>
        /// Returns false; EndOfInitialize instead closes the tips itself, once the furniture and
        /// host character are ready.
        /// </summary>
        protected override bool IsAutoDestroyTips
        {
            get { return false; }
        }

        protected override void Awake()
        {
            base.Awake();

            // The scene and its info must be present, or sceneParams stays null and the lookups
            // below fail. Both ids must be boxed longs because the casts unbox exactly. The other
            // four use "as", so a wrong type gives null rather than an exception.
            if (SceneManager.Instance.currentScene != null && SceneManager.Instance.currentScene.info != null)
            {
                sceneParams = SceneManager.Instance.currentScene.info;
            }
            roomHostUserId = (long)sceneParams["roomHostUserId"];
            territoryId = (long)sceneParams["roomTerritoryId"];
            visitResponse = sceneParams["visitResponse"] as VisitResponse;
            userRooms = sceneParams["userRooms"] as List<UserRoom>;
            userRoomSettings = sceneParams["userRoomSettings"] as List<UserRoomSetting>;
            otherUserInformation = sceneParams["otherUserInformation"] as OtherUserInformation;

            // The plate shows the host's name followed by "の部屋" ("'s room").
            nameplate.text = otherUserInformation.userProfile.GetName() + " の部屋";
        }

        /// <summary>マス目を作り、相手の家具と相手のまねきんを並べる</summary>
        protected override IEnumerator EndOfInitialize()
        {
            // The light switch takes its state from the first room setting only, so
            // userRoomSettings must hold at least one entry.
            InitGridField();
            interiorGroupController.OwnerUserId = roomHostUserId;
            interiorGroupController.Init(userRooms, null, null);
            btnLight.SetSwitchState(userRoomSettings[0].IsLightOn);

            otherRoomHostPlayer = Instantiate(otherRoomHostPlayerPrefab);
            otherRoomHostPlayer.userRoomList = userRooms;
            otherRoomHostPlayer.hostUserInfomation = otherUserInformation;
            otherRoomHostPlayer.Initialize(roomHostUserId);

            // Tips and the loading indicator are hidden only after every interior reports init and
            // the host's manekin exists.
            yield return new WaitUntil(() => interiorGroupController.IsInitAll() && otherRoomHostPlayer.manekin != null);
            PreloadManagerRoot.Instance.DisableTipsManager(isAnimate: true, isForceFinished: true);
            PreloadManagerRoot.Instance.DisableLodingPunyu();
        }

        protected override IEnumerator EndOfReady()
        {
            // The whole entrance sequence runs inside this coroutine, after the stamp entrance is
            // set up.
            stampEntrance.Init();
            yield return VisitActivity();
        }

        /// <summary>
        /// Scripted arrival. Several CoroutineCommon.WaitForCondition callbacks run in parallel and
        /// are tied together by the local flags completeAnimation, arrivedAtDoor and
        /// completeStatusGain. The coroutine itself only waits on those flags.
        /// </summary>
        IEnumerator VisitActivity()
        {
            // Stops the host's idle animation, then yields one frame before touching the door.
            otherRoomHostPlayer.manekin.AnimationController.StopAnimation();
            yield return null;

            // 扉の開け閉め
            Selririx.Pocoran.Controllers.InteriorController door = interiorGroupController.door;
            // The door's skeleton animation may not exist yet, so this waits for it. If its state
            // is null, the coroutine ends here and the buttons, camera release and door behavior
            // further down are never set up.
            yield return new WaitUntil(() => door.gameObject.GetComponentInChildren<SkeletonAnimation>() != null);
            var anim = door.gameObject.GetComponentInChildren<SkeletonAnimation>();
            if(anim.state == null){
                yield break;
            }

            // The door position is the midpoint of the door's grid tile, and the visitor starts
            // one cell lower on both axes. For example, Min (2,4) and Max (4,6) give a door at
            // (3,5) and a start at (2,4).
            IsometricPosition doorPos = new IsometricPosition((door.gridTile.Max.x + door.gridTile.Min.x) / 2, (door.gridTile.Max.y + door.gridTile.Min.y) / 2, 0);
            IsometricPosition centerPos = new IsometricPosition(doorPos.x - 1, doorPos.y - 1, 0);

            var completeAnimation = false;
            myRoomPlayerInstanse = Instantiate(myRoomPlayer);
            // The visitor is created before the door opens and given a frame to set itself up.
            myRoomPlayerInstanse.Initialize(false);
            yield return new WaitForEndOfFrame();
            // The start time is stored so the fallback below can tell when 5 seconds have passed.
            var prevTimeOfOpenDoor = Time.fixedTime;
            anim.state.SetAnimation(0, "open", false);
            // The Complete handler sets the flag only for an entry whose string is "open". It is
            // attached in the same frame as SetAnimation, before the animation can finish.
            anim.state.Complete += (state, trackIndex, loopCount) => {
                if(state.ToString() == "open"){
                    completeAnimation = true;
                }
            };
            // Finishes on the "open" completion or after 5 seconds of fixed time, so a missing
            // Complete event cannot stall the visit. Either way, the camera is stopped and the
            // visitor is placed at centerPos and made visible.
            CoroutineCommon.WaitForCondition(() =>{
                if(completeAnimation) return true;
                return (Time.fixedTime - prevTimeOfOpenDoor) >= 5;
            }, () => {
                completeAnimation = true;
                Selririx.Framework.SingletonMonoBehaviour<Selririx.Pocoran.Managers.CameraMoveManager>.Instance.PlayerCamera.Stop();
                myRoomPlayerInstanse.gridWalk.SetPosition(centerPos);
                myRoomPlayerInstanse.SetManekinVisibility(true);
            });

            // Wait until 「open」 finish
            var arrivedAtDoor = false;
            var completeStatusGain = false;
            // Waits until the visitor exists, has finished init and the door has been treated as
            // open.
            yield return new WaitUntil(() => myRoomPlayerInstanse != null && myRoomPlayerInstanse.isInit && completeAnimation);

            // The host's message plate appears only when the host has a non-empty hosting message.
            if (!ListExtensions.IsNullOrEmpty(otherUserInformation.userProfile.hostingMessage))
            {
                otherRoomHostPlayer.CreateMessagePlate();
            }

            // Both characters play "Visit" once and share one arrivedAtDoor flag, so whichever
            // finishes first releases the next steps.
            otherRoomHostPlayer.manekin.AnimationController.SetAnimation(
                "Visit",
                0,
                false,
                () => { arrivedAtDoor = true; },
                true,
                false,
                false);

            myRoomPlayerInstanse.manekin.AnimationController.SetAnimation(
                "Visit",
                0,
                false,
                () => { arrivedAtDoor = true; },
                true,
                false,
                false);

            // Sends the visitor to the host's current cell with GoTo and moves the camera onto the
            // host over 1.5.
            CoroutineCommon.WaitForCondition(() => arrivedAtDoor, () => {
                // The host position is copied component by component into a new value before being
                // passed to GoTo.
                var otherPlayerPos = IsometricPosition.zero;
                var otherPlayerCurrentPos = otherRoomHostPlayer.gridWalkController.CurrentPosition;
                otherPlayerPos = new IsometricPosition(otherPlayerCurrentPos.x, otherRoomHostPlayer.gridWalkController.CurrentPosition.y, otherRoomHostPlayer.gridWalkController.CurrentPosition.z);
                myRoomPlayerInstanse.gridWalk.GoTo(otherPlayerPos, 3);
                SingletonMonoBehaviour<CameraMoveManager>.Instance.MoveOnPlayer(IsometricUtil.IsometricToWorldPoint(otherRoomHostPlayer.gridWalkController.CurrentPosition), 1.5f);
            });

            // The door closes only once the visitor has arrived and stopped moving.
            CoroutineCommon.WaitForCondition(() => arrivedAtDoor && myRoomPlayerInstanse.gridWalk.isMoving == false, () => {
                anim.state.SetAnimation(0, "close", false);
            });

            // The visit's status gain is shown at the visitor only when visitResponse is non-null.
            // If it is null, completeStatusGain never becomes true and the wait below does not
            // end.
            CoroutineCommon.WaitForCondition(() => arrivedAtDoor && myRoomPlayerInstanse.gridWalk.isMoving == false && visitResponse != null, () => {
                SingletonMonoBehaviour<CollectibleManager>.Instance.GetStatusGain(myRoomPlayerInstanse.transform.position, visitResponse.result.statusGain);
                completeStatusGain = true;
            });

            yield return new WaitUntil(() => completeStatusGain);
            // After the gain appears, a fixed 3.5-second pause passes before control is handed to
            // the player.
            yield return new WaitForSeconds(3.5f);
            // 扉の開け閉め ここまで

            otherRoomHostPlayer.isMessagePlateOff = true;
            // A greeting balloon is offered only if not yet greeted; tapping it runs Greeting.
            if (!isGreeted)
            {
                otherRoomHostPlayer.CreateGreetingBalloon(() => { Greeting(); });
            }

            // For friends who have not donated, the donation popup opens automatically. Every path
            // in Donating, whether cancel, error or success, calls its callback, so this wait ends
            // in each case.
            if (otherUserInformation.IsFriend && !isDonated)
            {
                bool completeDonateStory = false;
                Donating(() => { completeDonateStory = true; });
                yield return new WaitUntil(() => completeDonateStory);
            }

            if (Menu.Instance.IsShow)
            {
                Menu.Instance.SetVisibility(true);
            }
            // The activity buttons exist only from here on, which is why gainCapacity is null
            // during the entrance.
            InitActivityButtons();
            CameraMoveManager.Instance.PlayerCamera.Move();

            interiorGroupController.SetDoorBehavior();

            // The visit ends by handing control back: the host is marked done and the player
            // manager is unstopped.
            otherRoomHostPlayer.isCompleteHostAction = true;
            PlayerManager.Instance.stop = false;
        }

        void Greeting()
        {
            // A repeat greeting only shows an alert and returns the fsm to idle.
            if (isGreeted)
            {
                Selririx.Pocoran.Manager.AlertManager.Instance.ShowAlert(AlertManager.AlertMessage.GREETED);
                fsm.GoIdle();
                return;
            }

            SingletonMonoBehaviour<CameraMoveManager>.Instance.Move(IsometricUtil.IsometricToWorldPoint(myRoomPlayerInstanse.gridWalk.CurrentPosition));

            // The fsm stays busy until PlayGreeting or the error callback sets it back to idle.
            fsm.GoBusy();
        
        // 挨拶APIを呼ぶタイミングでupdateする
            GreetingResultDao dao = new GreetingResultDao();
            dao.GreetAtRoom(roomHostUserId, (response) =>
            {
                // isGreeted is set before any movement, so a second tap during the walk is
                // refused.
                isGreeted = true;
                if (gainCapacity != null)
                {
                    gainCapacity.AddGreeting(otherUserInformation.IsFriend);
                }

                otherRoomHostPlayer.isGreetingBalloonOff = true;
                otherRoomHostPlayer.StopPlayer();

                var otherPlayerPos = otherRoomHostPlayer.gridWalkController.CurrentPosition;
                var myPlayerPos = myRoomPlayerInstanse.gridWalk.CurrentPosition;
                // Candidate cells around the host are tried in the order returned. The first cell
                // the visitor can path to is walked to and the greeting plays there. With no
                // candidates, or none reachable, the greeting plays where the visitor stands.
                var arrondPositionList = GridManager.Instance.GetArrondPositionInPreferenceToSide(otherPlayerPos, myPlayerPos);
                var statusGain = response.result.statusGain;
                if (arrondPositionList.Count == 0)
                {
                    // not arrond position.
                    PlayGreeting(statusGain, otherPlayerPos, myPlayerPos);
                }
                else
                {
                    // use arrond position
                    foreach (var pos in arrondPositionList)
                    {
                        bool hasPath = myRoomPlayerInstanse.gridWalk.SetPath(pos, 0);
                        if (hasPath)
                        {
                            SingletonMonoBehaviour<CameraMoveManager>.Instance.PlayerCamera.Move();
                            // FirstOrDefault reacts only to the first move end after this path
                            // starts, so the greeting plays once at the chosen cell.
                            myRoomPlayerInstanse.gridWalk.OnMoveEndAsObservable.FirstOrDefault().Subscribe(_ => {
                                PlayGreeting(statusGain, otherPlayerPos, pos);
                            });

                            // While the greeting animation has not finished, any mouse or touch
                            // release stops the camera and quits the walk. The subscription lives
                            // until this game object is destroyed.
                            this.UpdateAsObservable().Subscribe(_ => {
                                if(Input.GetMouseButtonUp(0))
                                {
                                    if (!isGreetingAnimationFinished)
                                    {
                                        SingletonMonoBehaviour<CameraMoveManager>.Instance.PlayerCamera.Stop();
                                        myRoomPlayerInstanse.gridWalk.QuitMove();
                                    }
                                }
                            }).AddTo(gameObject); ;
                            return;
                        }
                    }

                    // Move path is not found at last.
                    PlayGreeting(statusGain, otherPlayerPos, myPlayerPos);
                }
                Selririx.Pocoran.Util.ColomeGAUtil.LogEventWithCustomDim(ColomeGAEvent.Category.Act.ToString(), ColomeGAEvent.Action.Greet.ToString(), "あいさつ to=>" + roomHostUserId);
            },
            (error) =>
            {
                // On a failed request the flag stays false and the fsm returns to idle, so the
                // player can try again.
                fsm.GoIdle();
            }, null);
        }

        /// <summary>
        /// The two characters turn to face each other and both play "Greeting". The host resumes
        /// its own behavior only when its animation ends, and the status gain pops up at the host.
        /// </summary>
        void PlayGreeting(StatusGain statusGain, IsometricPosition otherPlayerPos, IsometricPosition myPlayerPos)
        {
            otherRoomHostPlayer.gridWalkController.Turn(myPlayerPos);
            myRoomPlayerInstanse.gridWalk.Turn(otherPlayerPos);
            myRoomPlayerInstanse.manekin.AnimationController.SetAnimation("Greeting", 0, false, null);
            otherRoomHostPlayer.manekin.AnimationController.SetAnimation("Greeting",
                0, false, () =>
            {
                otherRoomHostPlayer.StartPlayer();
            });

            SingletonMonoBehaviour<CollectibleManager>.Instance.GetStatusGain(otherRoomHostPlayer.transform.position, statusGain);

            // The flag and the idle state are set right away, not when the animations end.
            isGreetingAnimationFinished = true;
            fsm.GoIdle();
        }

        void Donating(Action onComplete = null)
        {
            // Wraps the optional callback so every exit path can call it without a null check.
            Action _onComplete = () =>
            {
                if(onComplete != null) onComplete();
            };

            if (!isDonated && otherUserInformation.IsFriend)
            {
                // The popup cover is keyed by this object's name and hidden again on both the
                // item-list result and its error.
                PopupCover.Instance.Show(this.name);
                new DonationItemDao().Request(data =>
                {
                    var popup = SingletonMonoBehaviour<PopupManager>.Instance.Create(donatePopup);
                    popup.Init(data.ToList(), donationItem =>
                    {
                        PopupCover.Instance.Hide(this.name);

                        // A null item means the popup closed without a choice, so only the
                        // callback runs.
                        if (donationItem != null)
                        {
                            otherRoomHostPlayer.StopPlayer();
                            SingletonMonoBehaviour<CameraMoveManager>.Instance.PlayerCamera.Move();
                            // The camera is centered on the host and locked before the request. It
                            // is unlocked on both the success and the error path.
                            SingletonMonoBehaviour<CameraMoveManager>.Instance.stopCameraMove = true;
                            SingletonMonoBehaviour<CameraMoveManager>.Instance.MoveOnPlayer(otherRoomHostPlayer.transform.position, 0.0f);

                            // The donate request waits 0.5 seconds after the camera moves.
                            CoroutineCommon.WaitForSeconds(0.5f, () =>
                            {
                                new Selririx.Pocoran.Dao.DonateResponseDao().RequestDonate(roomHostUserId, donationItem.itemId, response =>
                                {
                                    Selririx.Pocoran.Util.ColomeGAUtil.LogEventWithCustomDim(ColomeGAEvent.Category.Act.ToString(), ColomeGAEvent.Action.Donate.ToString(), "おすそ分け: itemId=" + donationItem.itemId +", to=>" + roomHostUserId);                                    
                                    // isDonated is set only here, so an error leaves donating
                                    // available.
                                    isDonated = true;
                                    var effectObject = GameObject.Instantiate(donatePrefab);
                                    effectObject.transform.SetParent(recieveDanate);
                                    effectObject.transform.localScale = Vector2.one;
                                    effectObject.Receive(response.result.donatedCommodity, otherRoomHostPlayer.transform.position, isDisplayTappedWhileMotion =>
                                    {
                                        otherRoomHostPlayer.manekin.AnimationController.SetAnimation("Glad", 0, false, null);
                                        // After the receive effect, the host plays "Glad" and
                                        // holds it for 3 seconds, or 1 second if the display was
                                        // tapped during the motion, before resuming and unlocking
                                        // the camera.
                                        float sec = !isDisplayTappedWhileMotion ? 3.0f : 1.0f;
                                        CoroutineCommon.WaitForSeconds(sec, () => {
                                            otherRoomHostPlayer.StartPlayer();
                                            SingletonMonoBehaviour<CameraMoveManager>.Instance.stopCameraMove = false;
                                            _onComplete();
                                        });
                                    });
                                }, error =>
                                {
                                    otherRoomHostPlayer.StartPlayer();
                                    SingletonMonoBehaviour<CameraMoveManager>.Instance.stopCameraMove = false;
                                    _onComplete();
                                });
                            });
                        }
                        else
                        {
                            _onComplete();
                        }
                    });
                }, error => {
                    PopupCover.Instance.Hide(this.name);
                    _onComplete();
                });
            }
            else
            {
                // When the guard fails, the alert explains why: already donated, or not a friend.
                // The callback still runs.
                if (isDonated)
                {
                    Selririx.Pocoran.Manager.AlertManager.Instance.ShowAlert(AlertManager.AlertMessage.DONATED);
                }
                else if(!otherUserInformation.IsFriend) {
                    Selririx.Pocoran.Manager.AlertManager.Instance.ShowAlert(AlertManager.AlertMessage.DONATE_NOT_FRIEND);
                }

                _onComplete();
            }
        }

        void Watering()
        {
            // Already watered only shows an alert and returns to idle.
            if (otherUserInformation.isWatered)
            {
                Selririx.Pocoran.Manager.AlertManager.Instance.ShowAlert(AlertManager.AlertMessage.WATERED);
                fsm.GoIdle();
                return;
            }

            // 温室に移動
            var info = new Dictionary<string, object>();
            // Watering happens in the host's garden scene, which is loaded with "watering" as the
            // string "true" and the host id as a boxed long. The fsm is left busy.
            info.Add("watering", "true");
            info.Add("hostUserId", roomHostUserId);

            SceneManager.Instance.Load(SceneManager.SceneName.OtherGarden, info, SceneManager.SceneAnimation.None);
        }

        void InitGridField()
        {
            // The grid starts at (-10,-10) and is 20 wide, 20 deep and 14 high.
            var fieldRange = new FieldRange();
            fieldRange.originX = -10;
            fieldRange.originY = -10;
            fieldRange.depth = 20;
            fieldRange.width = 20;
            fieldRange.height = 14;

            var state = new GridState(false, true, true);
            SingletonMonoBehaviour<GridManager>.Instance.Initialize(fieldRange, state);
        }

        /// <summary>あいさつ・おすそ分け・水やりのボタンと回数を出す</summary>
        void InitActivityButtons()
        {
            // The buttons are created as a child of this object. The greeting and watering buttons
            // set the fsm busy before their action; the donate button calls Donating directly with
            // no callback.
            gainCapacity = Instantiate(gainCapacityPrefab, transform);
            gainCapacity.greetingButton.SetAction(OnClickActivityButton);
            gainCapacity.donateButton.SetAction(button => Donating());
            gainCapacity.wateringButton.SetAction(OnClickWatering);
            gainCapacity.Check();
        }

        void OnClickActivityButton(UICommonButton button)
        {
            // Greeting sets the fsm busy again itself, and returns it to idle on a repeat greeting
            // or a request error.
            fsm.GoBusy();
            Greeting();
        }
        void OnClickWatering(UICommonButton button)
        {
            fsm.GoBusy();
            Watering();
        }
    }
}
