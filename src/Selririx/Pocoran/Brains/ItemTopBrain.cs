/*
 * Runs the item top screen. Start stops camera movement, hooks the header's back action, creates a
 * current scene record if none exists, and can dim the canvas so that one menu button stands out,
 * based on tutorial and story progress. Initialization links both banners and each notice button
 * to the state machine's busy and idle transitions, passing IsIdle as a check, and fills the
 * bottom banner. Once ready, a coroutine shows the top banners. Images are released on disable,
 * and objects are disposed through the scene end callback that Start registers.
 */
using Selririx.Framework;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SceneManager = Selririx.Pocoran.Managers.SceneManager;

namespace Selririx.Pocoran.Brains
{
    public class ItemTopBrain : BaseBrain<ItemTopBrain>
    {
        public CommonHeader header;
        public List<UINoticeButton> buttons;
        public BannerGroupController topBanner;
        public SingleBannerController bottomBanner;
        public SingleBottomMenu menu;
        public RectTransform beginnerNaviPanel;

        /// <summary>
        /// True only when the state machine's active state is named exactly "Idle".
        /// </summary>
        public bool IsIdle
        {
            get { return fsm.ActiveStateName == "Idle"; }
        }

        /// <summary>
        /// A num of zero or less shows every banner; otherwise only the first num are shown. With 5
        /// banners, num 3 takes the first 3, while num 10 is clamped by Math.Min to 5, so GetRange
        /// does not throw. If no banners are found, the top banner is neither filled nor shown.
        /// </summary>
        private IEnumerator ShowTopBanners(int num = 0, bool isSyncLoadIfPossible = false)
        {
            var now = DateTimeManager.Instance.SafeGetManagedTime();
            var userStatus = UserDataManager.Instance.GetStatus();

            var tops = ServerMasterManager.Instance.GetBanners(now, BannerModel.Placement.item_top, userStatus);
            if (0 < tops.Count)
            {
                List<BannerModel> items;
                if (0 < num)
                {
                    items = new List<BannerModel>();
                    items.AddRange(tops.GetRange(0, Math.Min(tops.Count, num)));
                }
                else
                {
                    items = tops;
                }
                topBanner.SetInfos(items, isSyncLoadIfPossible);
                topBanner.Show();
            }

            yield return null;
        }

        private void Start()
        {    
            CameraMoveManager.Instance.stopCameraMove = true;
            header.Init(OnBack, () => IsIdle);

            // Fallback for when this screen is entered with no current scene set: a scene record
            // for ItemTop with an empty info dictionary.
            if (SceneManager.Instance.currentScene == null)
            {
                var scene = new SceneManager.Scene();
                scene.sceneName = SceneManager.SceneName.ItemTop;
                scene.info = new Dictionary<string, object>();

                SceneManager.Instance.currentScene = scene;
            }

            var story = UserDataManager.Instance.GetStory(104);
            // && binds tighter than ||, so this runs when tutorial 101 equals -1, or when story
            // 104 is at package 1040004 or later and is not on its last package.
            if (Tutorial.Is(101, -1, Tutorial.Operator.Equal) || 1040004 <= story.PackageId && !story.IsLastPackage())
            {
                var scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
                // First() throws if no root object is named CommonCanvas.
                var canvas = scene.GetRootGameObjects().Where(g => g.name == "CommonCanvas").First().transform;
                var menuTr = canvas.FindChild("UICanvas/Low/Panel/ItemMainMenu");
                var target = menuTr.FindChild("Viewport/Container/MainItemArea/BtnGarden");

                // Scrolling is disabled so the highlighted button stays in place. The target call
                // comes after the canvas-wide call, which sets the whole canvas to false.
                menuTr.GetComponent<ScrollRect>().enabled = false;
                Tutorial.SetRaycastAndColor(false, canvas);
                Tutorial.SetRaycastAndColor(true, target);
            }

            Model.UserStoryModel story_03_02 = UserDataManager.Instance.GetStory(103);
            // Same highlight for story 103, but only at exactly package 1030002, and it targets
            // the fashion button.
            if (story_03_02 != null && story_03_02.PackageId == 1030002L) {
                UnityEngine.SceneManagement.Scene scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
                Transform canvas = scene.GetRootGameObjects().Where((GameObject g) => g.name == "CommonCanvas").First().transform;
                Transform menuTr = canvas.FindChild("UICanvas/Low/Panel/ItemMainMenu");
                Transform target = menuTr.FindChild("Viewport/Container/MainItemArea/BtnFashion");
                menuTr.GetComponent<ScrollRect>().enabled = false;
                Tutorial.SetRaycastAndColor(false, canvas, default(Color?), false);
                Tutorial.SetRaycastAndColor(true, target, default(Color?), false);
            }

            SceneManager.Instance.SetSceneEndCallback(FinalizeScene);
        }
        
        /// <summary>
        /// Final cleanup that runs when the scene ends. OnDisable only releases images and can run
        /// more than once before this.
        /// </summary>
        private void FinalizeScene()
        {
            for (int i = 0; i < buttons.Count; i++)
            {
                buttons[i].Dispose();
            }
            header.Dispose();
        }

        private void OnDisable()
        {
            for (int i = 0; i < buttons.Count; i++)
            {
                buttons[i].ReleaseImages();
            }
            header.ReleaseImages();
        }

        protected override IEnumerator EndOfInitialize()
        {
            var now = DateTimeManager.Instance.SafeGetManagedTime();

            // Banners get the busy and idle transitions so their own actions can switch the state
            // machine.
            topBanner.SetAction(fsm.GoBusy, fsm.GoIdle, () => IsIdle);
            bottomBanner.SetAction(fsm.GoBusy, fsm.GoIdle, () => IsIdle);
            var userStatus = UserDataManager.Instance.GetStatus();
            // Only a single bottom banner is used; when none is returned, it stays hidden.
            var banner = ServerMasterManager.Instance.GetBanner(now, BannerModel.Placement.item_bottom, userStatus);
            if (banner != null)
            {
                bottomBanner.SetInfo(banner);
                bottomBanner.Show();
            }

            for (int i = 0; i < buttons.Count; i++)
            {
                buttons[i].SetAction(LoadScene, () => IsIdle);
            }

            return base.EndOfInitialize();
        }

        protected override IEnumerator EndOfReady()
        {
            // Started rather than yielded, so the base EndOfReady is not held up. The default
            // arguments show all banners without requesting sync loading.
            StartCoroutine(ShowTopBanners());

            return base.EndOfReady();
        }

        private void OnIdle()
        {

        }

        private void OnBack()
        {
            SceneManager.Instance.BackToMainScene();
        }

        private void LoadScene(UINoticeButton btn)
        {
            // The state machine is moved to Positive before the button starts loading its scene.
            fsm.Positive();
            btn.LoadScene();
        }
    }
}
