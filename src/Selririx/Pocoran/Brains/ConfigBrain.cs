/*
 * Builds the settings menu and routes menu taps and state handlers to their screens. CreateCells
 * creates one cell per entry in cellDatas under the container. A cell tap sends that entry's
 * state-machine event. The handler methods then open an in-app web page, a social-link web view,
 * the external website, or navigate back a scene. The passbook handler first waits for
 * PurchaseManager to resend uncompleted receipts before it opens its page. The header's back tap
 * sends TAP_BACK, with IsIdle passed as its check.
 */
using System.Collections;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Controllers.Config;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Utils;
using UnityEngine;
using UnityEngine.Events;
using UniRx;

namespace Selririx.Pocoran.Brains
{
    /// <summary>
    /// プレイヤー情報編集ブレイン.
    /// </summary>
    public partial class ConfigBrain : BaseBrain<ConfigBrain>
    {
        /// <summary>
        /// ヘッダー.
        /// </summary>
        public CommonHeader header;

        /// <summary>
        /// ページャ.
        /// </summary>
        public RectTransform pager;

        /// <summary>
        /// コンテナ.
        /// </summary>
        public RectTransform container;

        /// <summary>
        /// メニューリスト.
        /// </summary>
        public List<ConfigCellController> cells;

        /// <summary>
        /// メニュー.
        /// </summary>
        public ConfigCellController cellPrefab;

        /// <summary>
        /// 通知.
        /// </summary>
        public NotificationConfigPopupController notificationConfigPopupPrefab;

        /// <summary>
        /// 画像.
        /// </summary>
        public GraphicConfigPopupController graphicConfigPopupPrefab;

        /// <summary>
        /// 音.
        /// </summary>
        public SoundConfigPopupController soundConfigPopupPrefab;

        /// <summary>
        /// メニューデータ.
        /// </summary>
        public ConfigCellController.Data[] cellDatas;

        /// <summary>
        /// Awake this instance.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// メニュー生成.
        /// </summary>
        public void CreateCells()
        {
            // コンテナが無い場合は何もしない
            if (container == null || cellPrefab == null)
                return;

            // コンテナの中身を削除
            for (int n = container.childCount - 1; n >= 0; n--)
                GameObject.DestroyImmediate(container.GetChild(n).gameObject);

            // 前のリストをクリア
            cells.Clear();

            // One cell is made per entry in cellDatas, in array order, so the container's children
            // and the cells list follow the array order; an empty array leaves both empty.
            foreach (var data in cellDatas)
            {
                // 生成処理
                ConfigCellController cell = Instantiate(cellPrefab);
                // The one-argument SetParent keeps the cell's world transform, which can change
                // its local scale under a scaled container; the next line resets the scale.
                cell.transform.SetParent(container);
                cell.transform.localScale = Vector2.one;
                // OnSelectCell later reads this cell's data.fsmEvent, so each entry's fsmEvent
                // decides which state event its tap sends.
                cell.Init(data);
                cells.Add(cell);
            }
        }

        /// <summary>
        /// Ends the of initialize.
        /// </summary>
        /// <returns>The of initialize.</returns>
        protected override IEnumerator EndOfInitialize()
        {
            // The first delegate turns a header back tap into TAP_BACK on the state machine; the
            // second hands the header the IsIdle check.
            header.Init(() => fsm.SendEvent("TAP_BACK"), () => IsIdle);
            yield break;
        }

        /// <summary>
        /// On idle.
        /// </summary>
        void OnIdle()
        {
        }

        /// <summary>
        /// 通帳.
        /// </summary>
        void OnBankbook()
        {
            // The work runs as a coroutine so the receipt resend can finish before the page opens.
            StartCoroutine(InnerOnBankbook());
        }

        IEnumerator InnerOnBankbook() {
            // The coroutine waits on what ResendAllUncompletedReceipt returns, and only then opens
            // the passbook page.
            yield return SingletonMonoBehaviour<PurchaseManager>.Instance.ResendAllUncompletedReceipt();
            ToWebPage("/passbook/@me");
        }

        /// <summary>
        /// 規約・ポリシー.
        /// </summary>
        void OnPolicy()
        {
            ToWebPage("/policy");
        }

        /// <summary>
        /// 連携.
        /// </summary>
        void OnSNSCooperation()
        {
            // Unlike the ToWebPage handlers, this builds the full URL from ApiEndPointUrl plus
            // "/social/link", and returns the state machine to idle from the web view's callback.
            SingletonMonoBehaviour<PopupManager>.Instance.CreateWebView(GlobalSettings.ApiEndPointUrl + "/social/link", () => { fsm.GoIdle(); });
        }

        /// <summary>
        /// 公式.
        /// </summary>
        void OnOfficial()
        {
            // The site opens outside the app, and the state machine goes idle right away without
            // waiting for the user to return.
            Application.OpenURL(GlobalSettings.WebSiteUrl);
            fsm.GoIdle();
        }

        /// <summary>
        /// ヘルプ.
        /// </summary>
        void OnHelp()
        {
            ToWebPage("/help");
        }

        /// <summary>
        /// お問い合わせ（録画）.
        /// </summary>
        void OnContact()
        {
            ToWebPage("/inquiry");
        }

        /// <summary>
        /// 戻る.
        /// </summary>
        void OnBack()
        {
            // Back navigation goes through SceneManager, not through a state event.
            ApplicationMonoBehaviour<SceneManager>.Instance.Back();
        }

        #region ビューイベント

        /// <summary>
        /// メニューイベント.
        /// </summary>
        /// <param name="btn">ボタンアタッチ.</param>
        private void OnSelectCell(ConfigCellController btn)
        {
            // The event name comes from the tapped cell's data, so each entry's fsmEvent string
            // must match an event name used by the state machine.
            fsm.SendEvent(btn.data.fsmEvent);
        }

        #endregion
    }
}
