/*
 * Drives the shop top screen, gating every tap on whether the PlayMakerFSM is in its "Idle" state.
 * Start stops camera movement and wires the header and shop buttons. When a tutorial or story step
 * is active, Start also switches off raycasts on the common canvas and leaves only one target
 * touchable. After initialization the base class calls EndOfInitialize, which fills the bottom
 * banner, trial gacha marker and diamond count, and EndOfReady, which starts the top banners. When
 * a momentary story completes, one-shot guidance coroutines check server history and PlayerPrefs
 * keys before showing a navi prefab over uiCanvasHighPanel. Scene end disposes the buttons and
 * header, and disabling releases their images.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DG.Tweening;
using Selririx.Framework;
using Selririx.Pocoran.Controller;
using UnityEngine;
using UnityEngine.UI;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Utils;
using UniRx;
using UniRx.Triggers;

namespace Selririx.Pocoran.Brains
{
    public class ShopTopBrain : BaseBrain<ShopTopBrain>
    {
        /// <summary>
        /// Resource name combined with the navi prefab path in PrepareGachaNavi.
        /// </summary>
        private string prefabName = "GachaSeriesNavi";
        // ----------------- Inspector user assignment -----------------
        public CommonHeader header;
        /// <summary>
        /// Each button loads its own scene through LoadScene, is disposed on scene end and releases
        /// its images on disable; PrepareGachaNavi picks the first whose name starts with "Gacha".
        /// </summary>
        public UINoticeButton[] buttons;
        public SingleBottomMenu menu;
        public BannerGroupController topBanner;
        public SingleBannerController bottomBanner;
        // ガチャ提供割合確認ボタン表示（時限式キャラ発生ガチャ開催中表示）
        public GameObject TrialGachaOpenImage;
        /// <summary>
        /// Parent for the navi prefabs instantiated by PrepareGachaNavi and BeginnerNaviCheck.
        /// </summary>
        public RectTransform uiCanvasHighPanel;


        // ----------------- PlayMakerFSM bridge -----------------

        public bool IsIdle
        {
            get
            {
                return fsm.ActiveStateName == "Idle";
            }
        }

        protected override void Awake()
        {
            // If no current scene is recorded, ShopTop is recorded with an empty info dictionary
            // before base.Awake runs.
            if (SceneManager.Instance.currentScene == null)
            {
                SceneManager.Instance.currentScene = new SceneManager.Scene
                {
                    sceneName = SceneManager.SceneName.ShopTop,
                    info = new Dictionary<string, object>()
                };
            }
            base.Awake();

            // On every frame until fsm.IsIdle() first returns true, the top banner scroll is held
            // at rest with zero velocity and zero content position; TakeWhile then ends the
            // subscription.
            this.UpdateAsObservable().TakeWhile(_ => (!fsm.IsIdle())).Subscribe(_ =>
            {
                topBanner.wrapedScroll.scrollRect.velocity = Vector2.zero;
                topBanner.wrapedScroll.scrollRect.content.anchoredPosition = Vector2.zero;
            });
        }

        /// <summary>
        /// num limits how many banners are shown, and 0 means all of them. For example, with 5
        /// banners num 3 shows the first 3, num 8 shows all 5, and no banners leaves the group
        /// hidden.
        /// </summary>
        private IEnumerator ShowTopBanners(int num = 0, bool isSyncLoadIfPossible = false)
        {
            DateTime now = DateTimeManager.Instance.SafeGetManagedTime();
            UserStatus userStatus = UserDataManager.Instance.GetStatus();
            List<BannerModel> tops = ServerMasterManager.Instance.GetBanners(now, BannerModel.Placement.shop_top, userStatus);
            if (tops.Count > 0)
            {
                var items = num > 0 ? new List<BannerModel>() : tops;
                if (num > 0)
                {
                    items.AddRange(tops.GetRange(0, Math.Min(tops.Count, num)));
                }

                topBanner.SetInfos(items, isSyncLoadIfPossible);
                topBanner.Show();
            }

            yield return null;
        }

        private void Start()
        {
            // UIがタッチドラッグでもカメラ動かないようにする
            SingletonMonoBehaviour<CameraMoveManager>.Instance.stopCameraMove = true;
            header.Init(OnBack, () => IsIdle);

            // In this tutorial state, input on CommonCanvas is switched off and only one garden
            // target is re-enabled; First throws if no root object is named CommonCanvas.
            if(Tutorial.Is(101L, -1L, Tutorial.Operator.Equal))
            {
                var scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();

                var range = scene.GetRootGameObjects().Where(g => g.name == "CommonCanvas");

                var canvas = range.First().transform;
                var scroll = canvas.FindChild("UICanvas/Low/Panel/Buttons");
                var container = scroll.FindChild("Container");
                var garden = container.FindChild("Garden");

                scroll.GetComponent<ScrollRect>().enabled = false;

                // The button container is pinned at a fixed local Y while its scroll is disabled.
                container.SetLocalPositionY(586f);
                
                Tutorial.SetRaycastAndColor(false, canvas);
                
                // At this step the bottom menu's garden button is the touchable target; at the
                // other steps it is the Garden shop button, which is also given a NaviComponent
                // aimed at "button_garden".
                if (Tutorial.Is(101L, 1010005L, Tutorial.Operator.Equal))
                {
                    Tutorial.SetRaycastAndColor(true, menu.btnGarden.transform);
                }
                else
                {
                    Tutorial.SetRaycastAndColor(true, garden);

                    GetOrAddComponent<NaviComponent>(garden.gameObject).SetTargetId("button_garden");
                }
            }
            else
            {
                // Outside that tutorial state, story 103's package picks the touchable targets:
                // for 1030001 the Gacha button and top banner, for 1030002 only the menu's
                // Container/MainMenu/Item.
                UserStoryModel story = UserDataManager.Instance.GetStory(103);
                if(story != null && story.PackageId == 1030001)
                {
                    var scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();

                    var range = scene.GetRootGameObjects().Where(g => g.name == "CommonCanvas");

                    var canvas = range.First().transform;
                    var scroll = canvas.FindChild("UICanvas/Low/Panel/Buttons");
                    var container = scroll.FindChild("Container");
                    var gacha = container.FindChild("Gacha");

                    scroll.GetComponent<ScrollRect>().enabled = false;
                    
                    Tutorial.SetRaycastAndColor(false, canvas);

                    Tutorial.SetRaycastAndColor(true, gacha);
                    Tutorial.SetRaycastAndColor(true, topBanner.gameObject.transform);
                }
                else if(story != null && story.PackageId == 1030002)
                {
                    var scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();

                    var range = scene.GetRootGameObjects().Where(g => g.name == "CommonCanvas");

                    var canvas = range.First().transform;
                    var scroll = canvas.FindChild("UICanvas/Low/Panel/Buttons");
                    var container = scroll.FindChild("Container");
                    var gift = menu.transform.FindChild("Container/MainMenu/Item");

                    scroll.GetComponent<ScrollRect>().enabled = false;
                    
                    Tutorial.SetRaycastAndColor(false, canvas);

                    Tutorial.SetRaycastAndColor(true, gift);
                }
            }

            ApplicationMonoBehaviour<SceneManager>.Instance.SetSceneEndCallback(FinalizeScene);

            for (int i = 0; i < buttons.Length; i++)
            {
                // Every shop button checks IsIdle before acting, so taps are ignored while the FSM
                // is busy.
                buttons[i].SetAction(LoadScene, () => IsIdle);
            }
        }

        private void FinalizeScene()
        {
            for(int i = 0; i < buttons.Length; i++)
            {
                buttons[i].Dispose();
            }
            header.Dispose();
        }

        private void OnDisable()
        {
            for(int i = 0; i < buttons.Length; i++)
            {
                buttons[i].ReleaseImages();
            }
            header.ReleaseImages();
        }

        // ----------------- PlayMakerFSM action hook-up -----------------
        public void LoadScene(UINoticeButton btn)
        {
            // fsm.GoBusy runs before the button starts loading; every button and the header read
            // IsIdle, which holds only while the FSM's active state is named "Idle".
            fsm.GoBusy();
            btn.LoadScene();
        }
        protected override IEnumerator EndOfInitialize()
        {
            // Both banners get the FSM's busy and idle transitions plus the IsIdle gate, so banner
            // taps follow the same lock as the buttons.
            topBanner.SetAction(fsm.GoBusy, fsm.GoIdle, () => IsIdle);
            bottomBanner.SetAction(fsm.GoBusy, fsm.GoIdle, () => IsIdle);
            // 初期化完了を待って
            yield return new WaitUntil(() => this.IsIdle);

            DateTime now = DateTimeManager.Instance.SafeGetManagedTime();

            // Trial Gacha Schedule
            GachaTrialSchedule trial = ServerMasterManager.Instance.GetGachaTrialSchedule();
            // The trial marker shows only when a trial schedule exists and is open at the managed
            // time.
            TrialGachaOpenImage.SetActive(trial != null && trial.IsOpen(now));

            UserStatus bannerStatus = UserDataManager.Instance.GetStatus();
            BannerModel bottom = ServerMasterManager.Instance.GetBanner(now, BannerModel.Placement.shop_bottom, bannerStatus);
            // The bottom banner stays hidden when there is no banner for this placement at this
            // time.
            if(bottom != null)
            {
                bottomBanner.SetInfo(bottom);
                bottomBanner.Show();
            }

            UserStatus orgStatus = UserDataManager.Instance.GetStatus();
            UserStatus status = UserDataManager.Instance.GetStatus();
            status.exp = orgStatus.exp;
            status.diamond = orgStatus.diamond;
            status.candy = orgStatus.candy;
            // The header shows the diamond count from the user status.
            header.diamondValue.text = orgStatus.diamond.ToString(); // 大切に
        }

        protected override IEnumerator EndOfReady()
        {
            // Passing 0 shows every top banner available.
            StartCoroutine(ShowTopBanners(0));
            yield return null;
        }

        private void OnBack()
        {
            ApplicationMonoBehaviour<SceneManager>.Instance.BackToMainScene();
        }

        /// <summary>
        /// Guidance starts only when story 103's PackageId is -1, the current level is below
        /// TutorialMaxLevel, and quest 100 exists and is not cleared; otherwise the method returns
        /// after the base call.
        /// </summary>
        protected override void OnMomentaryStoryComplete()
        {
            base.OnMomentaryStoryComplete();
            UserStoryModel userStory = UserDataManager.Instance.GetStory(103);
            if(userStory.PackageId != -1L)
            {
                return;
            }
            long currentLevel = UserDataManager.Instance.GetCurrentLevel().level;
            if(currentLevel >= GlobalSettings.TutorialMaxLevel)
            {
                return;
            }
            QuestModel qm = QuestModel.Find(a => a.Id == 100L);
            if(qm == null || qm.IsClear)
            {
                return;
            }
                // ショップチュートリアル時のガチャカテゴリボタンに直接表示したものは消えてしまうので遅延して表示する
                StartCoroutine(PrepareGachaNavi());

            // アイテム着せ替えおねぇさん誘導演出２
            if(PlayerPrefs.HasKey(SaveKeys.GachaDetailDisplayKey))
            {
                    // 併せて着せ替え誘導（順番逆にならないように走らせてから）
                    StartCoroutine(BeginnerNaviCheck());
            }
        }

        /// <summary>
        /// Runs at most until the navi has been shown once: the GachaSeriesNavi key is written only
        /// when the navi appears. Users who already have gacha history never write it, so they
        /// repeat the download on later calls.
        /// </summary>
        private IEnumerator PrepareGachaNavi()
        {
            if(PlayerPrefs.HasKey(SaveKeys.GachaSeriesNavi))
            {
                yield break;
            }

            bool historyCheck = false;
            bool doneGacha = false;
            GachaHistoryDao dao = new GachaHistoryDao();
            dao.Download(delegate(GachaHistory[] histories)
            {
                historyCheck = true;
                doneGacha = (histories != null && histories.Length > 0);
            });

            // The coroutine waits here until the download callback runs; if it never runs, the
            // coroutine never resumes.
            yield return new WaitUntil(() => historyCheck);

            // ガチャを一度もしていないユーザーのみ対象
            if(!doneGacha && !Tutorial.Is(101L, -1L, Tutorial.Operator.Equal))
            {
                string gachaNaviPrefab = Path.Combine(GlobalSettings.GetNaviPrefabPath(), prefabName);

                RectTransform gachaNavi = Instantiate(Resources.Load<RectTransform>(gachaNaviPrefab));
                gachaNavi.SetParent(uiCanvasHighPanel);
                gachaNavi.localScale = Vector3.one;
                gachaNavi.localPosition = Vector3.zero;

                // Saved right away, so the navi is not shown again even if the scene ends before
                // the user follows it.
                PlayerPrefs.SetString(SaveKeys.GachaSeriesNavi, "FINISH");
                PlayerPrefs.Save();

                // The string argument beginner_navi=gacha is added to the first button whose name
                // starts with "Gacha", so that button's scene load carries it.
                UINoticeButton.KeyAndValue kav = new UINoticeButton.KeyAndValue();
                kav.send = UINoticeButton.KeyAndValue.Send.STRING;
                kav.key = "beginner_navi";
                kav.valueString = "gacha";
                foreach(UINoticeButton button in buttons)
                {
                    if(button.name.StartsWith("Gacha"))
                    {
                        button.args.Add(kav);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Blocks input on the header, menu and shop buttons while server history decides whether
        /// to show the item button navi; every path after the block ends with ButtonActive(true).
        /// </summary>
        private IEnumerator BeginnerNaviCheck()
        {
            // チュートリアル時の対象外チェック
            if (Tutorial.Is(101L, -1L, Tutorial.Operator.Equal) || 
                PlayerPrefs.HasKey(SaveKeys.ItemGuidKey) ||
                UserDataManager.Instance.GetCurrentLevel().level >= GlobalSettings.TutorialMaxLevel)
            {
                yield break;
            }
            // クエスト情報確認
            QuestModel qm = QuestModel.Find(a => a.Id == 100L);
            // 現在のクエスト情報を取得できない場合
            if (qm == null || qm.IsClear)
            {
                yield break;
            }

            // タップ等をブロック
            ButtonActive(false);

                // Set by the layout check's callback, or directly when outfit experience is
                // already known; the wait below depends on it.
                bool checkEnd = false;
                // 着せ替えを一度も使ったことのないユーザーのみ対象
                bool outfitExperience = false;
                // 着せ替え中表示を一度も使ったことのないユーザーのみ対象
                bool layoutExperience = false;

                OutfitAlbumDao outfitAlbumDao = new OutfitAlbumDao();
                outfitAlbumDao.Execute(UserSettings.GetId(), delegate(OutfitAlbumResponse[] albums)
                {
                    // Only more than one album counts as outfit experience, so a user with a
                    // single album is still treated as having none.
                    if (albums != null && albums.Length > 1)
                    {
                        outfitExperience = true;
                        PlayerPrefs.SetString(SaveKeys.ItemGuidKey, "FINISH");
                        PlayerPrefs.Save();
                    }
                }, null, null);

                // Reads outfitExperience right after Execute returns, so the album result skips
                // the layout check only if its callback has already run by then.
                if (!outfitExperience)
                {
                    ChangeLayoutHistoryDao layoutHistoryDao = new ChangeLayoutHistoryDao();
                    layoutHistoryDao.Download(delegate(ChangeLayoutHistory[] layoutHistories)
                    {
                        if (layoutHistories != null && layoutHistories.Length > 0)
                        {
                            foreach (ChangeLayoutHistory history in layoutHistories)
                            {
                                // Only a layout change whose location is "room" counts as
                                // experience; the first match writes ItemGuidKey and stops the
                                // scan.
                                if ("room".Equals(history.location))
                                {
                                    layoutExperience = true;
                                    PlayerPrefs.SetString(SaveKeys.ItemGuidKey, "FINISH");
                                    PlayerPrefs.Save();
                                    break;
                                }
                            }
                        }
                        checkEnd = true;
                    });
                }
                else
                {
                    checkEnd = true;
                }

                yield return new WaitUntil(() => checkEnd);

                if (!outfitExperience && !layoutExperience)
                {
                    GachaHistoryDao dao = new GachaHistoryDao();
                    dao.Download(delegate(GachaHistory[] histories)
                    {
                        // With no gacha history there is nothing to show, and input is unblocked
                        // here because the method returns before the later ButtonActive(true).
                        if (histories == null || histories.Length == 0)
                        {
                            ButtonActive(true);
                            return;
                        }

                    string naviKey = "ItemButtonNavi";
                    string itemButtonNaviPrefab = Path.Combine(GlobalSettings.GetNaviPrefabPath(), naviKey);
                    ItemButtonNaviController itemButtonNavi = Instantiate(Resources.Load<ItemButtonNaviController>(itemButtonNaviPrefab));
                    itemButtonNavi.transform.SetParent(uiCanvasHighPanel);
                    itemButtonNavi.transform.localScale = Vector3.one;
                    itemButtonNavi.transform.localPosition = Vector3.zero;

                        // The navi receives the gacha histories and the bottom menu, and input is
                        // restored right after it is shown.
                        itemButtonNavi.Show(histories, menu);
                        ButtonActive(true);
                    });
                }
                else
                {
                    // アイテム着せ替え体験済み
                    ButtonActive(true);
                }
        }

        /// <summary>
        /// Turns raycast targets on or off for the header, the bottom menu and every shop button
        /// together.
        /// </summary>
        private void ButtonActive(bool active)
        {
            Tutorial.SetRaycast(active, header.gameObject.transform);
            Tutorial.SetRaycast(active, menu.gameObject.transform);

            foreach (UINoticeButton btn in buttons)
            {
                Tutorial.SetRaycast(active, btn.gameObject.transform);
            }
        }
    }
}
