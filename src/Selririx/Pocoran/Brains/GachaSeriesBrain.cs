/*
 * Builds the gacha series list screen. On initialization it places a trial-period banner when the
 * trial schedule is open, then prepares a coroutine that adds one button per series in period,
 * which starts once the screen is ready. A button press either grants the series' unowned interior
 * items (interiorGetMode) or stores the chosen series in nextArgs and advances the state machine.
 * Every button is registered with gachaSort, which sets up scrolling when a sort record exists and
 * then builds the sort list. Going to the detail scene hands the scroll position to gachaSort,
 * while going back deletes the sort record.
 */
using System.Collections;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Controllers.Shop.Gacha;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Brains {
    public class GachaSeriesBrain : BaseBrain<GachaSeriesBrain> {
        /// <summary>
        /// True only while the state machine's active state is named Idle; the header and every
        /// series button are given this check as their condition.
        /// </summary>
        public bool IsIdle {
            get { return fsm.ActiveStateName == "Idle"; }
        }
        
        /// <summary>
        /// When set, a press grants items from the series' catalog instead of moving on to the
        /// series itself.
        /// </summary>
        public bool interiorGetMode;

        public RectTransform btnContainer;
        public UIGachaSeriesListButton btnPrefab;
        public GachaTrialOpenPeriodBannerController trialOpenPeriodBannerPrefab;
        public CommonHeader header;
        public RectTransform uiCanvasHighPanel;

        public GachaListSort gachaSort;
        public ScrollRect scrollRect;
        
        IEnumerator createButtonsCoroutine;
        /// <summary>
        /// Arguments for the detail scene, reused across presses, so a later press overwrites the
        /// earlier info key.
        /// </summary>
        private Dictionary<string, object> nextArgs = new Dictionary<string, object>();

        protected override void Awake() {
            base.Awake();

            // Makes sure a current scene with an empty info dictionary exists, so
            // OnLoadGachaDetailScene can read currentScene.info.
            var scene = ApplicationMonoBehaviour<SceneManager>.Instance.currentScene;
            if (scene == null) {
                scene = new SceneManager.Scene() { info = new Dictionary<string, object>(), sceneName = SceneManager.SceneName.GachaSeries };
                ApplicationMonoBehaviour<SceneManager>.Instance.currentScene = scene;
            }

            var story103 = ApplicationMonoBehaviour<UserDataManager>.Instance.GetStory(103);
            if (story103.PackageId == 1030002) {
                Manager.Tutorial.SetRaycastAndColor(false, header.gameObject.transform, null, false);
            }
        }

        /// <summary>
        /// Skips series outside their period, yields frames between buttons, and finishes by
        /// applying the sort list.
        /// </summary>
        IEnumerator CreateButtons(List<GachaSeries> infos) {
            // Captured once; both the filter below and each button's later press check use this
            // same time.
            var now = ApplicationMonoBehaviour<DateTimeManager>.Instance.SafeGetManagedTime();
            bool isOpenGachaTrial = true;

            bool existSortData = GachaListSortRecord.Instance.IsExist();

            var story103 = ApplicationMonoBehaviour<UserDataManager>.Instance.GetStory(103);
            for (int index = 0; index < infos.Count; index++) {
                if (!infos[index].IsPeriod(now)) {
                    continue;
                }
                // While story 103 is at either of these packages, only avatar series get a button.
                if (story103 != null &&
                    (story103.PackageId == 1030001 || story103.PackageId == 1030002) &&
                    !infos[index].IsAvatar()) {
                    continue;
                }

                if (this.gameObject == null) {
                    yield break;
                }

                var button = Instantiate(btnPrefab);
                button.transform.SetParent(btnContainer);
                button.transform.localScale = Vector2.one;
                button.SetInfo(infos[index], now, isOpenGachaTrial);

                button.SetAction(
                    obj => {
                        this.fsm.GoBusy();
                        if (this.interiorGetMode) {
                            List<GachaSeriesCatalog> catalog = obj.info.GetCatalog();
                            foreach (GachaSeriesCatalog data in catalog) {
                                // Each unowned Interior entry is gained with its id set to the
                                // negated item id, e.g. prizeItemId 42 gives id -42.
                                if (!data.Has() && data.GetItemType() == global::Selririx.Pocoran.Model.ItemModel.ItemKind.Interior) {
                                    OwnedIdentifiedItem ownedIdentifiedItem = new OwnedIdentifiedItem();
                                    ownedIdentifiedItem.itemId = data.prizeItemId;
                                    ownedIdentifiedItem.id = -ownedIdentifiedItem.itemId;
                                    ApplicationMonoBehaviour<OwnedItemManager>.Instance.GainIdentified(ownedIdentifiedItem);
                                }
                            }
                            // The button is disabled and the state returns to Idle without leaving
                            // the screen.
                            obj.btn.interactable = false;
                            this.fsm.GoIdle();
                        } else {
                            this.fsm.GoIdle();
                            // The period is checked again against the captured time before the
                            // series is stored and Positive is called.
                            if (obj.info.IsPeriod(now)) {
                                nextArgs["info"] = obj.info;
                                this.fsm.Positive();
                            }
                        }
                    },
                    () => IsIdle);


                gachaSort.AddSeriesData(infos[index], button);

                //最初の一つだけNEW判定
                if ((index % 5) == 0) isOpenGachaTrial = false;

                // isOpenGachaTrial stays true until a button is created at an index divisible by
                // 5: if index 0 is in period only that button gets true, but if 0 to 2 are
                // skipped, buttons 3, 4 and 5 get true. After that, with no sort record, one frame
                // passes per button.
                if (!isOpenGachaTrial && !existSortData) {
                    yield return null;
                }
            }

            // With a sort record, scroll setup waits one frame after all buttons exist.
            if (existSortData) {
                yield return null;
                //全ボタン生成後にスクロールを設定
                gachaSort.SetupScroll(scrollRect);
            }

            //新規プレイヤー開催ガチャじゃない場合にソートとソート情報の適応
            gachaSort.CreateSortList(existSortData);
        }

        private void Start() {
            SingletonMonoBehaviour<CameraMoveManager>.Instance.stopCameraMove = true;
            header.Init(OnBack, () => IsIdle);
        }

        protected override IEnumerator EndOfInitialize() {
            var now = ApplicationMonoBehaviour<DateTimeManager>.Instance.SafeGetManagedTime();
            var trialSchedule = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetGachaTrialSchedule();
            if (trialSchedule == null) {
                Debug.Log("お試しガチャ開催期間情報がありません");
            }

            // お試しガチャ開催期間
            if (trialSchedule != null && trialSchedule.IsOpen(now)) {
                // Placed as the first child so it sits before every series button.
                var banner = Instantiate(trialOpenPeriodBannerPrefab);
                var transform = banner.transform;
                transform.SetParent(btnContainer);
                transform.SetAsFirstSibling();
                transform.localScale = Vector2.one;
                transform.localPosition = Vector3.zero;
                banner.SetInfo(trialSchedule.EndAt);
            }

            // The coroutine is only created here and started by EndOfReady, which must run after
            // this or StartCoroutine gets a null field.
            createButtonsCoroutine = CreateButtons(
                ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetGachaSeries(now: now));
            yield return null;
        }

        protected override IEnumerator EndOfReady() {
            yield return null;
            StartCoroutine(createButtonsCoroutine);
            yield return null;
        }

        private void OnLoadGachaDetailScene() {
            // elseメッセージがその場で叩かれるのでここでコールする
            var info = ApplicationMonoBehaviour<SceneManager>.Instance.currentScene.info;
            // Carries the beginner_navi flag from this scene's arguments into the detail scene's.
            if (info != null && info.ContainsKey("beginner_navi")) {
                nextArgs["beginner_navi"] = true;
            }
            
            ApplicationMonoBehaviour<SceneManager>.Instance.Load(SceneManager.SceneName.GachaDetail, nextArgs);

            // The scroll position is handed to gachaSort after the detail scene load is requested.
            gachaSort.RecordScroll(scrollRect);
        }

        private void OnBack() {
            if (ApplicationMonoBehaviour<SceneManager>.Instance.Has(SceneManager.SceneName.ShopTop))
            {
                ApplicationMonoBehaviour<SceneManager>.Instance.Back(SceneManager.SceneName.ShopTop, new Dictionary<string, object>());
            }
            else
            {
                ApplicationMonoBehaviour<SceneManager>.Instance.Load(SceneManager.SceneName.ShopTop, new Dictionary<string, object>());
            }
            
            // Removing the record makes the next CreateButtons see no sort data and yield per
            // button.
            GachaListSortRecord.Delete();
        }
    }
}
