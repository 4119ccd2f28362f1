/*
 * Runs the like-level shop screen. It shows the user's current like level as a clickable label, a
 * scroll view of shop items fed by a cell adapter, and a help web view. The label, item and help
 * actions only respond while the state machine is idle. OnConnectByItemAPI performs a purchase: on
 * success it refreshes the header and list and shows a success popup. On failure it waits briefly
 * for the API to settle, then reloads the user data and redraws the items and label before
 * returning to idle.
 */
using System;
using System.Collections;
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
using UniRx;
using UnityEngine;

namespace Selririx.Pocoran.Brains {
    public partial class LikeLevelShopBrain : BaseBrain<LikeLevelShopBrain> {
        public bool IsIdle {
            get { return fsm.ActiveStateName == "Idle"; }
        }

        #region SerializeField

        [SerializeField] private CommonHeader header;
        [SerializeField] private LikeLevelShopCellAdapter cellAdapter;
        [SerializeField] private AdapterScrollView adapterScrollView;
        [SerializeField] private LikeLevelShopItemContainerController likeLevelShopItemContainerControllerPrefab;
        [SerializeField] private LikeLevelShopTitleController titlePrefab;
        [SerializeField] private LikeLevelLabelController likeLevelLabelController;
        [SerializeField] private GardenShopConfirmPopupController confirmPopupPrefab;
        [SerializeField] private ConsumeItemMoveableItemPopupController movePopupPrefab;

        [SerializeField] private UICommonButton helpButton;

        #endregion

        private const string HELP_PATH = "/help/17";

        private void Start() {
            SingletonMonoBehaviour<CameraMoveManager>.Instance.stopCameraMove = true;

            header.Init(() => {
                // Back is routed through the state machine as a "TAP_BACK" event instead of
                // calling the scene manager directly.
                fsm.SendEvent("TAP_BACK");
            }, () => IsIdle);
        }

        protected override IEnumerator EndOfInitialize() {
            LikeLevelModel likeLevelModel =
                ApplicationMonoBehaviour<UserDataManager>.Instance.GetStatus().GetCurrentLikeLevel();
            likeLevelLabelController.LoadLikeLevelLabel(likeLevelModel);
            likeLevelLabelController.OnLabelClickAsObservable.Subscribe(_ => {
                // Clicks on the label are ignored unless idle, and the screen stays busy until the
                // like-level list popup closes.
                if (!fsm.IsIdle()) return;

                fsm.GoBusy();
                LikeLevelListPopupController.ShowPopup(() => {
                    fsm.GoIdle();
                }, null);
            });

            this.cellAdapter.Initialize(titlePrefab, likeLevelShopItemContainerControllerPrefab,
                Observer.Create<Tuple<LikeLevelShopItemContainerController, ShopItem>>(pair => {
                    // Item clicks outside the Idle state are dropped.
                    if (!IsIdle) return;
                    OnShopItemClick(pair.Item1, pair.Item2);
                }));

            this.adapterScrollView.SetAdapter(this.cellAdapter);

            // ヘルプボタン 
            helpButton.SetAction(_ => {
                fsm.GoBusy();
                // The help page address is the API endpoint followed by "/help/17".
                string url = GlobalSettings.ApiEndPointUrl + HELP_PATH;
                SingletonMonoBehaviour<PopupManager>.Instance.CreateWebView(url, () => { fsm.GoIdle(); });
            }, () => fsm.IsIdle());

            yield return base.EndOfInitialize();
        }


        protected override IEnumerator EndOfReady() {
            Debug.Log("EndOfReady");

            yield return base.EndOfReady();
        }

        private void OnIdle() {
            PopupCover.Instance.Hide(name);
        }

        private IEnumerator InnerRefresh() {
            // Waits until APIManager reports idle or 5 seconds of wall-clock time have passed,
            // whichever comes first. For example, if the API is still busy after 5 s, the wait
            // ends anyway.
            var t = DateTime.Now;
            yield return new WaitWhile(() => {
                return ((DateTime.Now - t).TotalSeconds < 5) && (!APIManager.Instance.IsIdle());
            });

            // Reloads the user data. The handler that takes an argument only returns to idle,
            // while the other one refreshes the shop items, scroll view and like-level label
            // before going idle.
            ApplicationMonoBehaviour<UserDataManager>.Instance.Init(true, _ => fsm.GoIdle(), () => {
                cellAdapter.RefreshShopItems();
                adapterScrollView.RefreshAll();

                LikeLevelModel likeLevelModel =
                    ApplicationMonoBehaviour<UserDataManager>.Instance.GetStatus().GetCurrentLikeLevel();
                likeLevelLabelController.LoadLikeLevelLabel(likeLevelModel);

                fsm.GoIdle();
            });
        }

        private void OnConnectByItemAPI(ShopRequestDao.ShopPurchaseItem shopPurchaseItem, ShopItem shopItem) {
            // On success, the header and list are refreshed before the success popup. On failure,
            // the error is logged and InnerRefresh resyncs the screen. The third callback ignores
            // the response.
            SingletonMonoBehaviour<ShopManager>.Instance.Purchase(shopPurchaseItem, () => {
                    header.Refresh();
                    adapterScrollView.RefreshAll();
                    OnShowSuccessPopup();
                }, error => {
                    Debug.LogError(error);
                    StartCoroutine(InnerRefresh());
                },
                res => { });
        }

        private void OnShowSuccessPopup() {
            // The user data is invalidated before the popup opens; the popup's callbacks do
            // nothing, so closing it does not change the state machine.
            ApplicationMonoBehaviour<UserDataManager>.Instance.Invalidate();

            // 交換しましたポップアップ
            SingletonMonoBehaviour<PopupManager>.Instance.CreateBasicPopup("交換しました",
                () => {
                },
                new BasicPopup.ButtonInfo(BasicPopup.ButtonType.OK, () => { }));
        }

        private void OnBack() {
            ApplicationMonoBehaviour<SceneManager>.Instance.Back();
        }
    }
}
