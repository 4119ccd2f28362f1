/*
 * Handles one expansion point on the edge of an island tile: it shows the sprite for its
 * connection state, and a tap on it can buy a new neighbouring island. Initialize must run before
 * Start, since Start subscribes to the reactive state that Initialize creates. A tap must pass
 * edit, range, requirement and FSM-idle checks; it then opens a popup and marks the FSM busy.
 * Confirming sends a create request and records the new island and its natural objects in user
 * data. A coroutine then plays a movie, asks the parent island controller to add the tile and
 * rebuilds natural objects before returning the FSM to idle.
 */
using Selririx.Framework;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers.Common;
using UnityEngine;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Triggers;
using UnityEngine.EventSystems;
using System;
using UniRx;
using System.Collections.Generic;
using Selririx.Pocoran.Util;
using System.Collections;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Controllers.Island
{
    /// <summary>
    /// 島を拡張する機能。島を拡張中の処理。状態に応じた画像の切り替え等。
    /// </summary>
    public class IslandConnectorController : CustomMonoBehaviour
    {
        /// <summary>
        /// Built once from the global asset base path and played full screen before the new tile is
        /// added.
        /// </summary>
        private static readonly string ISLAND_ADD_MOVIE_URL = GlobalSettings.CloudFrontUrl + "/assets/movie/island_add.mp4";

        /// <summary>
        /// 周りに土地がなく表示中。
        /// </summary>
        public SpriteRenderer smallLand;

        /// <summary>
        /// 広がっている部分をカバーしたやつ
        /// </summary>
        public SpriteRenderer connectSmallLand;

        /// <summary>
        /// 土地に置いている部分の状態
        /// </summary>
        public SpriteRenderer connectLand;

        /// <summary>
        /// 触れた箇所に広げられるので、当たり判定も変更する必要有り
        /// </summary>
        public Collider2D collider2d;

        /// <summary>
        /// この土地の親
        /// </summary>
        public IsometricPosition parentIlandBasePosition;

        /// <summary>
        /// 今の状態です。
        /// </summary>
        public ReactiveProperty<ConnectState> currentStateRP;
        /// <summary>
        /// Initial state: Initialize pushes this value into currentStateRP, which is what Change
        /// and CanExpand read.
        /// </summary>
        public ConnectState state;

        /// <summary>
        /// お庭管理
        /// </summary>
        public NaturalObjectGroupController naturalObjectGroupController;

        /// <summary>
        /// 島作成ポップアップ
        /// </summary>
        public IslandCreatePopup islandCreatePrefab;

        /// <summary>
        /// 島拡張の設定
        /// </summary>
        IslandRequirement targetIslandRequirement;

        NaviComponent _navi;

        /// <summary>
        /// Resolved on first use through GetOrAddComponent on the small-land sprite's GameObject,
        /// then cached.
        /// </summary>
        NaviComponent Navi
        {
             get {
                if (_navi == null) {
                     _navi = GetOrAddComponent<NaviComponent>(smallLand.gameObject);
                }
                return _navi;
             }
        }
        
        /// <summary>
        /// 編集可能かどうか
        /// </summary>
        private bool canEdit;

        /// <summary>
        /// ポップアップ表示中かを管理するもの
        /// </summary>
        public bool isPopupOpen = false;

        /// <summary>
        /// Static, so it is shared by every connector: once any of them queues the expansion story
        /// in CanExpand, no connector queues it again while the flag stays set.
        /// </summary>
        private static bool _expandErrorCheck;

        /// <summary>
        /// 初期化処理
        /// </summary>
        public void Initialize(IsometricPosition isopos, bool canEdit)
        {
            this.canEdit = canEdit;
            parentIlandBasePosition = isopos;
            // A fresh property is created and force-notified so it holds a value even when state
            // equals the default, and Start's subscription receives it immediately.
            currentStateRP = new ReactiveProperty<ConnectState>();
            currentStateRP.SetValueAndForceNotify(state);
        }
        
        private PlayMakerFSM fsm;

        /// <summary>
        /// 島拡張アイコン
        /// </summary>
        private void Start()
        {
            // 状態を変えるとスプライトを変える
            currentStateRP.Subscribe(state =>
                {
                    // Runs for the initial value and for each change. Sprites are switched first,
                    // then the tutorial finger is set or removed depending on CanExpand without
                    // alerts.
                    Change(state);
                    if (CanExpand(false)) {
                        Navi.SetTargetId("garden_island");
                    } else {
                        // “お庭拡張”のナビをしていたが、廃止する場合は消す
                        TutorialFingerManager.Instance.Remove(Navi);
                    }
                });

            // May be null, and in that case the tap filter below ignores every tap.
            fsm = ColomeUtil.GetCurrentBrainFsm();

            // タッチを検知したら
            collider2d.OnPointerDownAsObservable()
                .Where(_ => canEdit && CanExpand(true) && !isPopupOpen && fsm != null && fsm.IsIdle())
                .Subscribe(_ =>
                    {
                        ShowAddIslandPopup();
                    });
        }

        /// <summary>
        /// 島拡張ポップアップを表示する
        /// </summary>
        private void ShowAddIslandPopup()
        {
            // The FSM stays busy until the cancel callback, a failed create request or the end of
            // InnerCallAddIsland sets it idle again, which keeps further taps out in the meantime.
            fsm.GoBusy();
            var controller = Selririx.Framework.SingletonMonoBehaviour<PopupManager>.Instance.Create<IslandCreatePopup>(islandCreatePrefab);
            // targetIslandRequirement was filled by the CanExpand call in the tap filter. The
            // first callback confirms the expansion and the second cancels it, and both queue the
            // garden_island story.
            controller.SetInfo(targetIslandRequirement, () => {
                CallAddIsland(gameObject.name, parentIlandBasePosition);

                // お庭拡張ストーリ案内
                IdleTaskManager.AddAction(() => 
                    {
                        TutorialStoryManager.Instance.ReceiveNormalStoryKey("garden_island", () => 
                        {
                            isPopupOpen = false;
                        });
                    },
                    () => !isPopupOpen,
                    IdleTaskManager.Priority.Story
                );
            }, () => {
                IdleTaskManager.AddAction(() => 
                    {
                        TutorialStoryManager.Instance.ReceiveNormalStoryKey("garden_island", () => 
                        {
                            isPopupOpen = false;
                        });
                    },
                    () => !isPopupOpen,
                    IdleTaskManager.Priority.Story
                );
                fsm.GoIdle();
            });
        }

        private void CallAddIsland(string chiledIslandName, IsometricPosition currentPosition)
        {
            // The connector's GameObject name picks the direction, and an unrecognised name leaves
            // the request at (0, 0, 0). Example: with the parent at (28, 0, 0),
            // IslandConnectorUpRight gives (56, 0, 0) and IslandConnectorLowLeft gives (0, 0, 0).
            IsometricPosition addPosition = new IsometricPosition(0, 0, 0);

            if (chiledIslandName == "IslandConnectorUpLeft") {
                addPosition = new IsometricPosition(currentPosition.x, currentPosition.y + IslandBaseParentController.ISLAND_UNIT_SIZE, currentPosition.z);
            } else if (chiledIslandName == "IslandConnectorUpRight") {
                addPosition = new IsometricPosition(currentPosition.x + IslandBaseParentController.ISLAND_UNIT_SIZE, currentPosition.y, currentPosition.z);
            } else if (chiledIslandName == "IslandConnectorLowLeft") {
                addPosition = new IsometricPosition(currentPosition.x - IslandBaseParentController.ISLAND_UNIT_SIZE, currentPosition.y, currentPosition.z);
            } else if (chiledIslandName == "IslandConnectorLowRight") {
                addPosition = new IsometricPosition(currentPosition.x, currentPosition.y - IslandBaseParentController.ISLAND_UNIT_SIZE, currentPosition.z);
            }

            IslandCreateResponseDao islandCreateResponseDao = new IslandCreateResponseDao();
            islandCreateResponseDao.Request(addPosition,
                                            res => {
                                                IslandCreateResponse value = res;
                                                UnityEngine.Debug.Log(string.Format("島拡張成功 [territoryId:{0}, x:{1}, y:{2}]", value.result.territoryId, value.result.x, value.result.y));

                                                // 新しい土地を登録するために作成する
                                                UserIsland registeringUserIsland = new UserIsland();
                                                registeringUserIsland.territoryId = value.result.territoryId;
                                                registeringUserIsland.x = value.result.x;
                                                registeringUserIsland.y = value.result.y;

                                                // ユーザ情報に作成した土地情報を追加（ついでにキャッシュソースを無効にする）
                                                UserDataManager.Instance.AddIsland(registeringUserIsland);

                                                // Starts false and is set true by the story
                                                // callback; it is the condition handed to
                                                // IdleTaskManager for this action.
                                                bool complete = false;

                                                IdleTaskManager.AddAction(() => {
                                                    TutorialStoryManager.Instance.ReceiveNormalStoryKey("garden_island", () => 
                                                    {
                                                        complete = true;
                                                    });
                                                }, () => complete, IdleTaskManager.Priority.Story);

                                                // ユーザ情報に追加されたお庭ごとの自然物リストを追加する
                                                UserIslandNaturalObjectDao userIslandNaturalObjectDao = new UserIslandNaturalObjectDao();
                                                // A failed download still runs the expansion
                                                // coroutine, only with an empty natural object list,
                                                // so the FSM is released in both cases.
                                                userIslandNaturalObjectDao.DownloadByTerritoryId(value.result.territoryId, _naturalObjects => 
                                                                                                  {
                                                                                                    // ユーザー情報を再取得する
                                                                                                    UserDataManager.Instance.Invalidate();

                                                                                          var naturalObjectList = _naturalObjects.ToList<Selririx.Pocoran.Models.UserIslandNaturalObject>();
                                                                                          UserDataManager.Instance.AddNaturalObjects(naturalObjectList);

                                                                                          // The coroutine runs on this component, so it stops
                                                                                          // if this object is destroyed or deactivated before
                                                                                          // it finishes.
                                                                                          StartCoroutine(InnerCallAddIsland(addPosition, naturalObjectList));
                                                                                                  }, _error => {
                                                                                                    StartCoroutine(InnerCallAddIsland(addPosition, new List<Selririx.Pocoran.Models.UserIslandNaturalObject>()));
                                                                                                  });
                                            }, error => {
                                              // On a failed create request nothing is recorded and
                                              // only the FSM is released, so the point can be
                                              // tapped again.
                                              fsm.GoIdle();
                                            });
        }

        /// <summary>
        /// お庭拡張のコアコード。拡張前演出等を行う。
        /// </summary>
        IEnumerator InnerCallAddIsland(IsometricPosition addPosition, List<UserIslandNaturalObject> natulalObjects)
        {
			// ムービー再生
			Handheld.PlayFullScreenMovie(ISLAND_ADD_MOVIE_URL, Color.white, FullScreenMovieControlMode.Hidden, FullScreenMovieScalingMode.AspectFill);

			// On handheld devices Unity pauses while a full-screen movie plays. The two
			// end-of-frame waits then let frames pass before the garden is refreshed.
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();

            UserDataManager.Instance.RefreshGarden();

            // Expects this connector to be a direct child of an island tile whose
            // IslandBaseController holds its parent controller. AddIsland there adds the new tile
            // after its own half-second delays.
            GameObject islandBase = gameObject.transform.parent.gameObject;
            IslandBaseParentController islandBaseParent = islandBase.GetComponent<IslandBaseController>().islandBaseParentController;
            islandBaseParent.AddIsland(addPosition);

            // Natural objects are initialised with the full island list from user data, which
            // already includes the island recorded after the create request.
            naturalObjectGroupController.Initialize(
                natulalObjects,
                UserDataManager.Instance.GetIsland(),
                true
            );

            fsm.GoIdle();
        }

        /// <summary>
        /// 状態を管理するメソッド
        /// </summary>
        private void Change(ConnectState state)
        {
            // Each case first hides all sprites through Reset. None and ConnectLand disable the
            // collider, while ConnectSmallLand leaves it as it was, so it stays tappable only if
            // it was enabled before.
            switch (state)
            {
                case ConnectState.None:
                    Reset();
                    collider2d.enabled = false;
                    break;
                case ConnectState.ConnectSmallLand:
                    Reset();
                    smallLand.enabled = true;
                    // connectSmallLand is optional and is skipped when not assigned.
                    if(connectSmallLand != null)
                    {
                        connectSmallLand.enabled = true;
                    }

                    break;
                case ConnectState.ConnectLand:
                    Reset();
                    connectLand.enabled = true;
                    collider2d.enabled = false;
                    break;
            }
        }

        /// <summary>
        /// リセット
        /// </summary>
        private void Reset()
        {
            smallLand.enabled = false;
            if (connectSmallLand != null)
            {
                connectSmallLand.enabled = false;
            }
            connectLand.enabled = false;
        }

        /// <summary>
        /// 拡張可能かどうか
        /// </summary>
        private bool CanExpand(bool showAlert)
        {
            // コネクトスモールland状態のみ条件チェック可能
            if (currentStateRP.Value != ConnectState.ConnectSmallLand) {
                return false;
            }

            // This is a side effect of the check. Once more than one island exists and editing is
            // allowed, the garden_island story is queued a single time across all connectors,
            // before the range and requirement tests.
            if (canEdit && !_expandErrorCheck && UserDataManager.Instance.GetIsland().Count > 1) {
				_expandErrorCheck = true;

                bool complete = false;

                IdleTaskManager.AddAction(() => {
                    TutorialStoryManager.Instance.ReceiveNormalStoryKey("garden_island", () => 
                    {
                        complete = true;
                    });
                }, () => complete, IdleTaskManager.Priority.Story);
			}


            // The range check uses the larger of |x| and |y| of the small-land sprite's isometric
            // position. Example: (14, -20) gives 20 and passes, while (28, 0) gives 28 and is
            // rejected.
            IsometricPosition posIso = IsometricUtil.WorldToIsometricPoint(smallLand.transform.position, 0);
            int absX = Mathf.Abs(posIso.x);
            int absY = Mathf.Abs(posIso.y);
            int absXY = Mathf.Max(absX, absY);
            
            if (absXY > 20){
                Debug.Log("上限範囲外につき拡張不可");
                return false;
            }

            targetIslandRequirement = null;
            var islands = UserDataManager.Instance.GetIsland();
            // The next island's order is the current count plus one, so with 3 islands the
            // requirement with islandOrder 4 is looked up. The entry found is kept for the popup.
            targetIslandRequirement = ServerMasterManager.Instance.GetIslandRequirement().Find(a => a.islandOrder == islands.Count + 1);

            if (targetIslandRequirement == null)
            {
                Debug.Log(islands.Count + 1 + "個目のお庭のislandRequirementが登録されていないため拡張不可");
                return false;
            }

            // Only a level shortfall can show an alert, and only when showAlert is true, as on a
            // tap; the state-change check in Start passes false.
            if (!targetIslandRequirement.requirement.IsLevelEnough())
            {
                if (showAlert)
                {
                    string message = string.Format(AlertManager.AlertMessage.LEVEL_ROCK, (int)targetIslandRequirement.requirement.levelCapacity);
                    AlertManager.Instance.ShowAlert(message, true);
                }
                return false;
            }

            return true;
        }
    }
}
