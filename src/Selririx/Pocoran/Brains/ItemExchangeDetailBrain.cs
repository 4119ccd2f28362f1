/*
 * Shows the exchange catalog of one item exchange series, which is passed in the scene arguments
 * under "info". It lets the user switch between all items and only the items the user holds, and
 * exchange a tapped item through confirm and complete popups. It can also jump to the gacha
 * screens linked to the series. Static members of TabExchnageItemController hold the shared data:
 * SetUp builds the item arguments and gacha series list that the container, the sort view and the
 * move button read later. A tap stores the tapped controller in tappedButton before the state
 * machine is advanced, and the confirm, positive and exchange handlers all read that field, so
 * they depend on a tap happening first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Brains {
    public class ItemExchangeDetailBrain : BaseBrain<ItemExchangeDetailBrain> {
        public TabLineItemContainerController itemContainer;

        public GameObject objEmpty;
        public UIImageButton btnSort;
        public UICommonButton btnCancel;
        public UICommonButton btnMove;
        public UIImageItem imgTop;

        public Text txtSort;

        public CommonHeader header;

        public Material grayScale;
        public Image imgPressed;

        /// <summary>
        ///     遷移前情報.
        /// </summary>
        private Dictionary<string, object> args;

        /// <summary>
        ///     遷移先情報.
        /// </summary>
        private Dictionary<string, object> nextArgs = new Dictionary<string, object>();

        /// <summary>
        ///     選択中シリーズ.
        /// </summary>
        private ItemExchangeSeries series;

        /// <summary>
        /// Set on each item tap and read by OnShowConfirmPopup, OnConfirmPositive and OnExchange;
        /// it stays null until the first tap.
        /// </summary>
        private TabExchnageItemController tappedButton;

        public string POPUP_CONFIRM_PATH = "Prefabs/Popup/ItemExchangeConfirmPopup";
        public string POPUP_CHECK_PATH = "Prefabs/Popup/ItemExchangeCheckPopup";
        public string POPUP_COMPLETE_PATH = "Prefabs/Popup/ItemExchangeCompletePopup";


        /// <summary>
        /// True while the owned-only ("Sorted") view is shown; btnSort_OnClick flips it.
        /// </summary>
        private bool sort;

        private void Start() {
            SingletonMonoBehaviour<CameraMoveManager>.Instance.stopCameraMove = true;
            // Disposal of the buttons and header is deferred until the scene manager ends this
            // scene.
            ApplicationMonoBehaviour<SceneManager>.Instance.SetSceneEndCallback(FinalizeScene);
        }

        private void FinalizeScene() {
            btnCancel.Dispose();
            btnMove.Dispose();
            btnSort.Dispose();
            header.Dispose();
        }

        /// <summary>
        /// Releases button and header images whenever the component is disabled, separately from
        /// the disposal done at scene end.
        /// </summary>
        private void OnDisable() {
            btnCancel.ReleaseImages();
            btnMove.ReleaseImages();
            btnSort.ReleaseImages();
            header.ReleaseImages();
        }

        protected override IEnumerator EndOfInitialize() {
            args = ApplicationMonoBehaviour<SceneManager>.Instance.currentScene.info;
            bool isReady = false;
            // The header's back action switches to busy before going back, and the header is only
            // enabled once isReady is set after the first Sort call.
            header.Init(() => {
                fsm.GoBusy();
                ApplicationMonoBehaviour<SceneManager>.Instance.Back();
            }, () => isReady);

            // シリーズのカタログを並べる
            series = args["info"] as ItemExchangeSeries;
            // Must run before the container is initialised, because itemArgs and gachaSeries are
            // filled here from the series and the managed time.
            TabExchnageItemController.SetUp(series, ApplicationMonoBehaviour<DateTimeManager>.Instance.GetManagedTime());
            itemContainer.Init<TabExchnageItemController>(TabExchnageItemController.itemArgs, btn => {
                tappedButton = btn;
                fsm.TapItem();
            }, () => IsIdle);

            // Only the presence of the "Sorted" key is checked, not its value;
            // ItemExchangeSeriesBrain adds it with true.
            Sort(args.ContainsKey("Sorted"));
            isReady = true;

            yield return base.EndOfInitialize();
        }

        private void OnIdle() {
            PopupCover.Instance.Hide(name);
        }

        /// <summary>
        ///     交換の確認.
        /// </summary>
        private void OnShowConfirmPopup() {
            // The cover shown here is hidden again by OnIdle or by MoveGachaDetail.
            PopupCover.Instance.Show(name);
            var prefab = Resources.Load<ItemExchangeConfirmPopupController>(POPUP_CONFIRM_PATH);
            // Passes the tapped catalog and three callbacks: OnConfirmPositive, a jump to the
            // gacha screens through btnMove_OnClick, and a return to idle.
            SingletonMonoBehaviour<PopupManager>.Instance.Create(prefab).Init(tappedButton.catalog, OnConfirmPositive, () => btnMove_OnClick(null), () => fsm.GoIdle());
        }

        /// <summary>
        ///     交換する.
        /// </summary>
        private void OnExchange() {
            // After a successful exchange the sorted catalogs are rebuilt before the refresh, so
            // the owned-only view includes the new holdings. Closing the complete popup returns to
            // idle, and errors also return to idle through OnExchangeError.
            SingletonMonoBehaviour<ShopManager>.Instance.Exchange(tappedButton.catalog, () => {
                TabExchnageItemController.CreateSortedCatalogs();
                itemContainer.Refresh();
                var popup = SingletonMonoBehaviour<PopupManager>.Instance.Create(Resources.Load<BasePopup>(POPUP_COMPLETE_PATH));
                popup.SetAction(() => fsm.GoIdle());
                popup.Open();
            }, OnExchangeError);
        }

        /// <summary>
        /// With true, the "Sorted" list is shown, or the empty object if there are no sorted
        /// catalogs. With false, the "Default" list is always shown.
        /// </summary>
        private void Sort(bool value) {
            sort = value;
            if (value) {
                imgPressed.enabled = true;

                if (TabExchnageItemController.HasSortedCatalogs()) {
                    objEmpty.gameObject.SetActive(false);
                    itemContainer.gameObject.SetActive(true);
                    itemContainer.Show("Sorted");
                    txtSort.text = "所持アイテム表示中";
                } else {
                    txtSort.text = "表示アイテムなし";
                    objEmpty.gameObject.SetActive(true);
                    itemContainer.gameObject.SetActive(false);
                }
            } else {
                imgPressed.enabled = false;

                objEmpty.gameObject.SetActive(false);
                itemContainer.gameObject.SetActive(true);
                btnSort.imgButton.SetAllDirty();
                txtSort.text = "全アイテム表示中";
                itemContainer.Show("Default");
            }
        }


        #region ガチャへ遷移


        /// <summary>
        ///     ガチャ詳細遷移処理.
        /// </summary>
        /// <param name="info">ガチャシリーズ情報.</param>
        private void MoveGachaDetail(GachaSeries info) {
            // Clearing first keeps keys from an earlier transition, such as "infos", from being
            // carried into the gacha detail scene.
            nextArgs.Clear();
            nextArgs["info"] = info;
            PopupCover.Instance.Hide(name);
            ApplicationMonoBehaviour<SceneManager>.Instance.Load(SceneManager.SceneName.GachaDetail, nextArgs);
        }


        #endregion


        #region event

        /// <summary>
        /// Branches on the number of linked gacha series: more than one opens the series list with
        /// the whole list under "infos", exactly one opens that series' detail directly, and zero
        /// returns to idle without changing scene.
        /// </summary>
        private void btnMove_OnClick(UICommonButton btn) {
            fsm.GoBusy();

            nextArgs.Clear();

            int count = TabExchnageItemController.gachaSeries.Count;
            if (count > 1) {
                nextArgs["infos"] = TabExchnageItemController.gachaSeries;
                ApplicationMonoBehaviour<SceneManager>.Instance.Load(SceneManager.SceneName.GachaSeries, nextArgs);
            } else if (count == 1) {
                MoveGachaDetail(TabExchnageItemController.gachaSeries[0]);
            } else {
                fsm.GoIdle();
            }
        }

        private void btnCancel_OnClick(UICommonButton btn) {
            Sort(false);
        }

        private void btnSort_OnClick(UIImageButton btn) {
            Sort(!sort);
        }

        #endregion


        private void OnConfirmPositive() {
            // If the catalog cannot currently be exchanged, the flow returns to idle instead of
            // moving on to the exchange.
            if (!tappedButton.catalog.IsExchange()) {
                fsm.GoIdle();
            } else {
                fsm.Positive();
            }
        }

        /// <summary>
        /// The error itself is ignored; the only effect is a return to idle.
        /// </summary>
        private void OnExchangeError(Exception error) {
            fsm.GoIdle();
        }


    }
}
