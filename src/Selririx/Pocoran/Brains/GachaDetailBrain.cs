/*
 * Drives the gacha detail screen. EndOfInitialize reads the GachaSeries from the current scene's
 * info, wires the header's back action and the roll button, and loads the top image. A roll first
 * requests any reserved trial result, then opens a confirm popup whose choice goes to Roll. Roll
 * may divert to the trial confirm, a diamond shortage popup, or the ShopManager gacha call. Prizes
 * play through the sea animation before a result popup, whose choice calls Roll again with
 * isContinue true. Popup cancel callbacks and OnRollError are given GoIdle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;
using UnityEngine;

namespace Selririx.Pocoran.Brains {
    /// <summary>
    /// ガチャ詳細画面. 確認ポップアップで回し方を選び、抽選演出の後に結果を表示する
    /// </summary>
    public class GachaDetailBrain : BaseBrain<GachaDetailBrain> {
        /// <summary>ガチャのチュートリアルを経験済みかのキー</summary>
        public const string tutorialKey = "GachaDetailBrain$TutorialExperienced";

        public CommonHeader header;
        public UIImageItem imgTop;
        public UICommonButton btnRoll;
        public RectTransform uiCanvasHighPanel;

        public GachaConfirmPopupController confirmPopupPrefab;
        public GachaSeaController seaPrefab;
        public GachaResultPopupController resultPopupPrefab;
        public GachaTrialPurchaseConfirmPopupController trialConfirmPopupPrefab;
        public GachaTrialPurchaseCompletePopupController trialCompletePopupPrefab;

        /// <summary>
        /// Null when the scene info lacks a usable "info" entry; the roll button's predicate then
        /// stays false.
        /// </summary>
        private GachaSeries series;

        private void Start() {
            SingletonMonoBehaviour<CameraMoveManager>.Instance.stopCameraMove = true;
        }

        protected override IEnumerator EndOfInitialize() {
            var scene = ApplicationMonoBehaviour<SceneManager>.Instance.currentScene;
            object info;
            // The scene, its info dictionary and the "info" key may each be absent. The as cast
            // also leaves series null for any other type.
            if (scene != null && scene.info != null && scene.info.TryGetValue("info", out info)) {
                series = info as GachaSeries;
            }

            header.Init(OnBack, () => IsIdle);
            btnRoll.SetAction(btn => OnRoll(), () => IsIdle && series != null);
            if (series != null) {
                imgTop.LoadFromAssetBundle(series.imageUrl);
            }

            yield return base.EndOfInitialize();
        }

        private void OnBack() {
            fsm.GoBusy();
            var sceneManager = ApplicationMonoBehaviour<SceneManager>.Instance;
            // Returns to an existing GachaSeries scene when the scene manager holds one, otherwise
            // loads it fresh with an empty info dictionary.
            if (sceneManager.Has(SceneManager.SceneName.GachaSeries)) {
                sceneManager.Back(SceneManager.SceneName.GachaSeries);
            } else {
                sceneManager.Load(SceneManager.SceneName.GachaSeries, new Dictionary<string, object>());
            }
        }

        /// <summary>回し方の確認. お試しガチャの予約があればそれも選べる</summary>
        private void OnRoll() {
            fsm.GoBusy();
            // The reserved trial response is captured, so each confirm choice passes it on to
            // Roll; request errors go to OnRollError.
            new GachaReservedTrialCheckDao().Request(reserved => {
                var popup = SingletonMonoBehaviour<PopupManager>.Instance.Create(confirmPopupPrefab, uiCanvasHighPanel);
                popup.SetInfo(series, rollType => Roll(rollType, reserved, false), GoIdle, reserved);
            }, OnRollError, null, null);
        }

        private void Roll(GachaRollType rollType, GachaReservedTrialResultResponse reserved, bool isContinue) {
            fsm.GoBusy();
            // CheckReservedTrial is not a roll. With a reserved result it shows the trial confirm;
            // without one it reopens the confirm flow through OnRoll.
            if (rollType == GachaRollType.CheckReservedTrial) {
                if (reserved != null) {
                    ShowTrialConfirm(reserved);
                } else {
                    OnRoll();
                }
                return;
            }
            // A diamond roll without enough diamonds shows the shortage popup, whose first
            // callback retries Roll with the same arguments.
            if (rollType == GachaRollType.Diamond && !series.IsDiamondEnable()) {
                SingletonMonoBehaviour<PurchaseManager>.Instance.ShowDiamondShortPopup(() => Roll(rollType, reserved, isContinue), GoIdle);
                return;
            }

            SingletonMonoBehaviour<ShopManager>.Instance.Gacha(series, rollType, result => {
                header.Refresh();
                // A trial result in the response is not animated here; it is wrapped as a reserved
                // response and offered for purchase first.
                if (result.trialResult != null) {
                    ShowTrialConfirm(new GachaReservedTrialResultResponse {
                        trialResult = result.trialResult,
                        identifiedPrizeResults = result.identifiedPrizeResults
                    });
                    return;
                }
                // While the new gacha tutorial applies, the experienced key is stored as 1 and
                // saved at once.
                if (Tutorial.IsNewGachaTutorial()) {
                    PlayerPrefs.SetInt(tutorialKey, 1);
                    PlayerPrefs.Save();
                }
                // The sea plays every prize, and only when it finishes does the result popup open.
                PlaySea(result.identifiedPrizeResults, isContinue, () => ShowResult(result.identifiedPrizeResults));
            }, OnRollError);
        }

        /// <summary>抽選演出. 最後までタップしたら演出を片付けて次へ</summary>
        private void PlaySea(List<GachaIdentifiedPrizeResult> prizes, bool isContinue, Action onFinished) {
            var sea = Instantiate(seaPrefab);
            sea.transform.SetParent(uiCanvasHighPanel, false);
            // The sea object is cleared through CallDestory before onFinished runs.
            sea.Play(prizes, () => {
                sea.CallDestory();
                onFinished();
            }, isContinue);
        }

        private void ShowResult(List<GachaIdentifiedPrizeResult> prizes) {
            var popup = SingletonMonoBehaviour<PopupManager>.Instance.Create(resultPopupPrefab, uiCanvasHighPanel);
            // The result popup gets only the last prize; with three prizes that is prizes[2]. A
            // roll chosen there passes null as reserved and true as isContinue.
            popup.SetInfo(series, prizes[prizes.Count - 1], rollType => Roll(rollType, null, true), GoIdle, null);
        }

        /// <summary>お試しガチャの結果を買うか、取っておくか</summary>
        private void ShowTrialConfirm(GachaReservedTrialResultResponse reserved) {
            var popup = SingletonMonoBehaviour<PopupManager>.Instance.Create(trialConfirmPopupPrefab, uiCanvasHighPanel);
            popup.SetInfo(reserved, () => PurchaseTrial(reserved), GoIdle);
        }

        private void PurchaseTrial(GachaReservedTrialResultResponse reserved) {
            // The diamond balance is checked against the trial's required diamonds before the
            // purchase request; a shortage shows an info popup that returns to idle.
            if (!ApplicationMonoBehaviour<UserDataManager>.Instance.IsEnoughDiamond(reserved.trialResult.requiredDiamond)) {
                SingletonMonoBehaviour<PopupManager>.Instance.ShowInfoPopup("ダイヤが足りません", GoIdle);
                return;
            }
            SingletonMonoBehaviour<ShopManager>.Instance.PurchaseTrialGachaItem(reserved.trialResult, purchased => {
                header.Refresh();
                PlaySea(purchased.identifiedPrizeResults, false, () => {
                    var popup = SingletonMonoBehaviour<PopupManager>.Instance.Create(trialCompletePopupPrefab, uiCanvasHighPanel);
                    // Unlike ShowResult, the completion popup receives the whole prize list.
                    popup.SetInfo(series, purchased.identifiedPrizeResults, rollType => Roll(rollType, null, true), GoIdle, null);
                });
            }, OnRollError);
        }

        private void OnRollError(Exception error) {
            // Logs the error and returns the FSM to idle, so the screen accepts input again.
            Debug.LogError(error);
            GoIdle();
        }

        private void GoIdle() {
            fsm.GoIdle();
        }
    }
}
