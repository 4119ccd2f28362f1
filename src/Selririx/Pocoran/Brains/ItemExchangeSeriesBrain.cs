/*
 * Lists the item exchange series from the server master data that are within their period at the
 * current time, with one button for each. Tapping a button checks the period again against a fresh
 * time, stores the series in nextArgs and advances the state machine.
 * OnLoadItemExchangeDetailScene then opens the detail scene with those arguments. Start makes sure
 * that a current scene record exists, so later reads of currentScene.info work even when this
 * screen is the first one loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Controllers.Shop;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;
using UnityEngine;

namespace Selririx.Pocoran.Brains {
    public class ItemExchangeSeriesBrain : BaseBrain<ItemExchangeSeriesBrain> {
        public RectTransform btnContainer;
        public ItemExchangeSeriesListButton btnPrefab;
        public CommonHeader header;

        /// <summary>
        ///     遷移先情報.
        /// </summary>
        private Dictionary<string, object> nextArgs = new Dictionary<string, object>();

        private DateTime currentTime;


        public bool IsIdle {
            get { return fsm.ActiveStateName == "Idle"; }
        }


        protected override void Awake() {
            base.Awake();
        }

        private void Start() {
            SingletonMonoBehaviour<CameraMoveManager>.Instance.stopCameraMove = true;
            header.Init(OnBack, () => IsIdle);

            SceneManager.Scene scene = ApplicationMonoBehaviour<SceneManager>.Instance.currentScene;
            // Without a current scene, a placeholder with an empty info dictionary is registered,
            // so the ContainsKey check in the tap handler never reads a null scene.
            if (scene == null) {
                scene = new SceneManager.Scene();
                scene.info = new Dictionary<string, object>();
                scene.sceneName = SceneManager.SceneName.ItemExchangeSeries;
                ApplicationMonoBehaviour<SceneManager>.Instance.currentScene = scene;
            }
        }

        protected override IEnumerator EndOfInitialize() {
            // Any failure to get the time sends the user back to the previous scene.
            Action<Exception> onError = error => {
                ApplicationMonoBehaviour<SceneManager>.Instance.Back();
                return;
            };

            // The list is only built once the state machine has reached Idle.
            yield return new WaitWhile(() => !IsIdle);

            List<ItemExchangeSeries> seriesList =
                ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemExchangeSeries();
            bool loaded = false;
            ApplicationMonoBehaviour<DateTimeManager>.Instance.GetTime(now => {
                seriesList.ForEach(series => {
                    // Series outside their period at the fetched time get no button.
                    if (!series.IsPeriod(now)) return;

                    var obj = Instantiate(btnPrefab);
                    obj.transform.SetParent(btnContainer);
                    // Reparenting can change the scale, so it is reset to 1.
                    obj.transform.localScale = Vector2.one;
                    obj.SetInfo(series, now);
                    obj.SetAction(o => {
                        ApplicationMonoBehaviour<DateTimeManager>.Instance.GetTime(n => {
                                // The period is checked again at tap time, because the screen may
                                // stay open after a series ends. If it has ended, the tap does
                                // nothing.
                                if (o.info.IsPeriod(n)) {
                                    fsm.Positive();
                                    nextArgs["info"] = o.info;
                                    // When this scene's info holds "infos", the detail scene opens
                                    // in owned-only mode. nextArgs is never cleared here, so once
                                    // "Sorted" is set it stays set for later taps.
                                    if (ApplicationMonoBehaviour<SceneManager>.Instance.currentScene.info
                                        .ContainsKey("infos")) {
                                        nextArgs["Sorted"] = true;
                                    }
                                }
                            }, onError, null);
                    }, () => IsIdle);
                });
                loaded = true;
            }, onError);

            while (!loaded) yield return null;
        }

        private void OnLoadItemExchangeDetailScene() {
            ApplicationMonoBehaviour<SceneManager>.Instance.Load(SceneManager.SceneName.ItemExchangeDetail, nextArgs);
        }

        private void OnBack() {
            ApplicationMonoBehaviour<SceneManager>.Instance.Back();
        }
    }
}
