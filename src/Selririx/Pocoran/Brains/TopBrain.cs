/*
 * Drives the title screen through a PlayMaker state machine. Tapping start runs LoadData: it sends
 * TAP_START, shows the loading cover and disables the start image. After half a second it starts
 * the data managers and polls every frame until they report ready, then refreshes them and loads
 * the Room scene. An init error restores the cover and button instead. The reset button asks for
 * confirmation, then recursively deletes the cache directory under the "del" cover, and shows a
 * completion popup only if the delete succeeded.
 */
using System.Collections;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Utils;
using static Selririx.Pocoran.Utils.PlayMakerExtensions;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Brains
{
    /// <summary>
    /// トップシーンのアプリケーションクラス.
    /// </summary>
    public class TopBrain : SingletonMonoBehaviour<TopBrain>
    {
        /// <summary>
        /// FiniteStateMachine.
        /// </summary>
        [SerializeField] PlayMakerFSM fsm;

        /// <summary>
        /// スタートボタン.
        /// </summary>
        public UIImageButton btnStart;

        /// <summary>
        /// 設定ボタン.
        /// </summary>
        public UICommonButton btnConfig;

        /// <summary>
        /// ゲームリセット.
        /// </summary>
        public UICommonButton btnRemove;

        /// <summary>
        /// ローディングカバー.
        /// </summary>
        public Canvas objLoading;

        public Button configButton;

        /// <summary>
        /// CheckTopButtonIdle relies on this: idle means the active state is named "Idle".
        /// </summary>
        public bool IsIdle { get { return fsm.ActiveStateName == "Idle"; } }

        void OnInit()
        {
            // This only logs when the version is not "0.0.0"; either way the state machine then
            // goes idle.
            if(GlobalSettings.ApplicationVersion != "0.0.0") {
                Debug.Log("Go to Store");
            }
            fsm.Idle();
        }

        void OnIdle()
        {
            btnStart.gameObject.SetActive(true);
        }

        void OnCheckUserData()
        {
        }

        void OnLogin()
        {
            Dictionary<string, object> json = new Dictionary<string, object>();
            // Home loads with an empty parameter map, and the last lambda is true once progress
            // exceeds 0.9, e.g. 0.9 gives false and 0.95 gives true.
            ApplicationMonoBehaviour<SceneManager>.Instance.Load(
                SceneManager.SceneName.Home,
                json,
                SceneManager.SceneAnimation.FadeInOunt,
                (operation) => (operation > 0.9f)? true: false
            );
        }

        void OnSignin()
        {
        }

        void OnShowDataLoadPopup()
        {
            // No popup is created here; the handler logs and returns to idle.
            Debug.Log("OnShowDataLoadPopup");
            fsm.Idle();
        }

        #region ビューイベント

        private void OnStart(UIImageButton btn) { TapStart(); }

        IEnumerator LoadData()
        {
            fsm.SendEvent("TAP_START");
            objLoading.enabled = true;
            btnStart.imgButton.enabled = false;
            // Loading waits half a second after the cover appears before the managers start.
            yield return new WaitForSeconds(0.5f);

            bool initFailed = false;
            // The error callback both marks the failure and returns the state machine to idle; the
            // captured local lets the loop below see it.
            Support.Instance.InitDataManagers(true, (error) => { initFailed = true; fsm.GoIdle(); });

            // マネージャーが初期化されているかをチェック
            while (! Support.CheckDataManagersInit())
            {
                // Failure is checked only while the managers are not yet ready. On failure the
                // cover hides, the start image re-enables and no scene loads; without an error or
                // readiness it keeps polling each frame.
                if (initFailed)
                {
                    objLoading.enabled = false;
                    btnStart.imgButton.enabled = true;
                    yield break;
                }
                yield return null;
                continue;
            }

            // Managers are refreshed only after all report initialized, just before the Room scene
            // loads.
            Support.RefreshDataManagers();

            // Room loads with an empty parameter map and, unlike Home, no animation or progress
            // arguments.
            ApplicationMonoBehaviour<SceneManager>.Instance.Load(
                SceneManager.SceneName.Room,
                new Dictionary<string, object>()
            );
        }

        private void TapStart()
        {
            StartCoroutine(LoadData());
        }

        private bool CheckTopButtonIdle(UICommonButton btn)
        {
            // The button argument is ignored; every top button is gated only on IsIdle.
            return IsIdle;
        }

        private void OnRemove(UICommonButton btn)
        {
            // Cancel has no callback, so only OK deletes anything.
            SingletonMonoBehaviour<PopupManager>.Instance.CreateBasicPopup(
                "データを全て消去します\nよろしいですか？",
                null,
                new BasicPopup.ButtonInfo(BasicPopup.ButtonType.CANCEL, null),
                new BasicPopup.ButtonInfo(BasicPopup.ButtonType.OK, () => {
                    // Show and Hide use the same "del" key, so the cover shown here is hidden on
                    // both the error path and the completion popup.
                    SingletonMonoBehaviour<PopupCover>.Instance.Show("del");
                    string path = PersistenceUtility.GetAbsoluteCachePath();
                    try
                    {
                        // The whole cache directory is deleted recursively. Any exception is
                        // logged, hides the cover and returns before the completion popup.
                        System.IO.Directory.Delete(path, true);
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogException(e);
                        SingletonMonoBehaviour<PopupCover>.Instance.Hide("del");
                        return;
                    }
                    // Both the popup's close callback and its OK button hide the cover.
                    SingletonMonoBehaviour<PopupManager>.Instance.CreateBasicPopup(
                        "データを消去しました",
                        () => SingletonMonoBehaviour<PopupCover>.Instance.Hide("del"),
                        new BasicPopup.ButtonInfo(
                            BasicPopup.ButtonType.OK, () => SingletonMonoBehaviour<PopupCover>.Instance.Hide("del")
                        )
                    );
                }));
        }

        #endregion
    }
}
