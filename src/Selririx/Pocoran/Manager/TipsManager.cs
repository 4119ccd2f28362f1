/*
 * Shows a tips image and a banner on a loading screen behind an animated background transition.
 * ShowTips activates the object and starts the LoadTips coroutine, which asks ServerMasterManager
 * for loading-view entries. With no entries it waits out the transition and shows the bundled
 * defaultTexture images. Otherwise LoadTipsTexture picks a random tips entry and a random banner
 * entry, and the coroutine waits for its completion callback. StartObservable then reloads the
 * tips every 7 seconds and forwards pointer clicks to a LoadingPunyuController; both subscriptions
 * live in disposeUpdateTex and disposeEffect until Dispose, which Disable and OnDestroy call.
 */
using Selririx.Pocoran.Animations;
using Selririx.Pocoran.Controller;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UnityEngine.EventSystems;
using UniRx.Triggers;
using Selririx.Pocoran.Controllers.Common;


namespace Selririx.Pocoran.Manager
{
    public class TipsManager : Framework.UIMonoBehaviour
    {
        public RectTransform panel;
        public RawImage tipsImage;
        public RawImage bannerImage;
        /// <summary>
        /// Fallback tips images, used in array order by ShowDefaultTips; Disable sets this to null,
        /// which turns the fallback off until it is assigned again.
        /// </summary>
        public Texture2D[] defaultTexture;
        /// <summary>
        /// When true, the default images wrap back to the first after the last one; when false, the
        /// last image stays.
        /// </summary>
        public bool isLoop;

        /// <summary>
        /// Position in defaultTexture of the next image to show; ShowTips resets it to 0.
        /// </summary>
        private int textureIndex;
        private Texture2D _texture;
        /// <summary>
        /// Created on first use at tipsImage's sizeDelta truncated to int (a 640.7 x 360 rect gives
        /// a 640 x 360 texture) and bound to tipsImage; LoadImage later replaces that size with the
        /// size of the decoded image.
        /// </summary>
        private Texture2D TipsTexture
        {
            get
            {
                if (_texture == null)
                {
                    Vector2 size = tipsImage.rectTransform.sizeDelta;
                    _texture = new Texture2D((int)size.x, (int)size.y, TextureFormat.RGBA32, false);
                    tipsImage.texture = _texture;
                }
                return _texture;
            }
        }

        private Texture2D _bannerTexture;
        /// <summary>
        /// Built in the same lazy way as TipsTexture, but from bannerImage's rect and bound to
        /// bannerImage.
        /// </summary>
        private Texture2D bannerTexture
        {
            get
            {
                if (_bannerTexture == null)
                {
                    Vector2 size = bannerImage.rectTransform.sizeDelta;
                    _bannerTexture = new Texture2D((int)size.x, (int)size.y, TextureFormat.RGBA32, false);
                    bannerImage.texture = _bannerTexture;
                }
                return _bannerTexture;
            }
        }

        private List<Model.LoadingViewModel> loadingViewList;
        /// <summary>
        /// True from the start of a tips Init call until its success or error callback runs;
        /// LoadTipsTexture uses it to refuse overlapping loads.
        /// </summary>
        private bool isLoadingTipsTexture;

        [SerializeField]
        private TipsBackgroundTransition backgroundTransition;
        private PopupCover cover;
        private LoadingPunyuController loadingPunyu;

        /// <summary>
        /// Starts with the background hidden and hands both RawImages to the transition before any
        /// ShowTips call.
        /// </summary>
        private void Awake()
        {
            backgroundTransition.Hide();
            backgroundTransition.SetImage(tipsImage, bannerImage);
        }

        /// <summary>
        /// Cancels the timer and the click subscriptions, puts reset_tex (null by default) on
        /// tipsImage and deactivates the object, so the next ShowTips runs a full load again.
        /// </summary>
        public void Disable(Texture2D reset_tex = null)
        {
            Dispose();
            tipsImage.texture = reset_tex;
            defaultTexture = null;
            gameObject.SetActive(false);
        }

        #region ObservableManage
        IDisposable disposeUpdateTex = null;
        IDisposable disposeEffect = null;
        /// <summary>
        /// Each handle is set to null after disposal, so a second call does nothing.
        /// </summary>
        void Dispose()
        {
            if (disposeUpdateTex != null)
            {
                disposeUpdateTex.Dispose();
                disposeUpdateTex = null;
            }
            if(disposeEffect != null)
            {
                disposeEffect.Dispose();
                disposeEffect = null;
            }
        }
        #endregion

        /// <summary>
        /// The transition reports whether the background ended up shown; onAnimEnd runs only when
        /// it reports hidden.
        /// </summary>
        public void HideBackground(bool isAnimate = false, Action onAnimEnd = null, bool isForceFinished = false)
        {
            backgroundTransition.Hide(isAnimate,
                (isShown) =>
                {
                    if (!isShown)
                    {
                        onAnimEnd?.Call();
                    }
                },
                isForceFinished);
        }

        #region Main
        public enum TipsImageCondition
        {
            Normal,
            ToField,
        }

        /// <summary>
        /// While the object is already active, a second call only reports onLoad and does not start
        /// another load; onError is passed along but is not invoked in this code.
        /// </summary>
        public void ShowTips(Action onLoad, Action<Exception> onError, bool isDelayAnimationStart = true, TipsImageCondition condition = TipsImageCondition.Normal)
        {
            if (gameObject.activeSelf)
            {
                onLoad?.Call();
                return;
            }
            gameObject.SetActive(true);
            this.textureIndex = 0;
            StartCoroutine(LoadTips(isDelayAnimationStart,onLoad, onError, condition));
        }

        private IEnumerator LoadTips(bool isDelayAnimationStart,Action onLoad, Action<Exception> onError, TipsImageCondition condition = TipsImageCondition.Normal)
        {
            backgroundTransition.Show(true, isDelayAnimationStart);

            int result = 0;

            var mLoadingViewList = Framework.ApplicationMonoBehaviour<Managers.ServerMasterManager>.Instance.GetLoadingView();
            // A non-empty list skips this block and takes the server path below; a null or empty
            // list uses the default textures.
            if (mLoadingViewList != null && mLoadingViewList.Count > 0)
            {
            }
            else
            {
                float time = 0f;
                if (backgroundTransition.isAnimating)
                {
                    // Spends about one second of frame time (roughly 60 frames at 60 fps) so the
                    // default tips appear after the transition animation.
                    while (time <= 1f)
                    {
                        // 遷移時間分を消化
                        time += Time.deltaTime;
                        yield return null;
                    }
                }

                // tipsは出す
                tipsImage.enabled = true;
                ShowDefaultTips();

                StartObservable();
                onLoad?.Call();
                yield break;
            }
            this.loadingViewList = mLoadingViewList;

            // result stays 0 until the completion callback sets it to 1, and the WaitWhile below
            // holds the coroutine until then.
            result = 0;
            if (loadingViewList != null)
            {
                try
                {
                    LoadTipsTexture(
                    () =>
                    {
                        result = 1;
                    }, TipsImageCondition.Normal);
                }
                catch(Exception e)
                {
                    onLoad?.Call();
                    Debug.LogError("Tipsのロードに失敗しました: " + e);
                }
                yield return new WaitWhile(() => result == 0);
                // The 7-second refresh and the click handling start only after the first load has
                // reported completion.
                StartObservable();
            }

            var lastUpdate = DateTime.Now;
            onLoad?.Invoke();
        }

        private void LoadTipsTexture(Action onCompleted = null, TipsImageCondition condition = TipsImageCondition.Normal)
        {
            // 重複処理対策
            if (isLoadingTipsTexture)
            {
                onCompleted?.Call();
                Debug.LogError("Tipsはすでにロード中です");
                return;
            }

            // データの取得
            var period = Framework.ApplicationMonoBehaviour<DateTimeManager>.Instance.GetManagedTime();
            List<Model.LoadingViewModel> targetList;

            // An entry qualifies when it is in period and the player's level is high enough. The
            // level comes from UserDataManager when it has one, else from the cached UserProfile.
            // With no cached profile every in-period entry passes; a cached level 5 excludes an
            // entry with levelCapacity 10.
            targetList = loadingViewList.FindAll(loadingView =>
            {
                if (!loadingView.IsInPeriod(period)) return false;
                if (Framework.ApplicationMonoBehaviour<Managers.UserDataManager>.Instance.GetCurrentLevel() != null)
                {
                    return Framework.ApplicationMonoBehaviour<Managers.UserDataManager>.Instance.IsEnoughLevel(loadingView.levelCapacity);
                }
                else
                {
                    Models.UserProfile user = new Models.UserProfile();
                    user = Model.LocalCache.GetData(user);
                    if (user == null)
                    {
                        return true;
                    }
                    else
                    {
                        if (user.level < loadingView.levelCapacity)
                        {
                            return false;
                        }
                        return true;
                    }
                }
            });
            // If nothing qualifies, the whole list is used instead, and the period is checked
            // again below.
            if (targetList == null || targetList.Count == 0)
            {
                targetList = loadingViewList;
            }


            var validLoadingViewTipsList = targetList.FindAll(lv => lv.IsInPeriod(period) && lv.GetImageType() == Model.LoadingViewModel.ImageType.tips);

            var target_targetList = validLoadingViewTipsList;
            // ToField narrows the choice to entries whose target scene is the field. It does so
            // only when at least one such entry exists; otherwise every valid tips entry is kept.
            switch (condition)
            {
                case TipsImageCondition.ToField:
                    var targetListFiltering = target_targetList.FindAll(lv => lv.GetToSceneName() == Managers.SceneManager.SceneName.field);
                    if (targetListFiltering != null && targetListFiltering.Count > 0)
                    {
                        validLoadingViewTipsList = targetListFiltering;
                    }
                    break;
            }

            //Background画像
            var foundIndex = 0;
            // With no tips entry, completion is reported at once and the loading flag is never
            // set.
            if (validLoadingViewTipsList.Count == 0)
            {
                onCompleted?.Call();
            }
            else
            {
            isLoadingTipsTexture = true;
            // Random.Range with ints excludes the upper bound, so 3 candidates give an index from
            // 0 to 2.
            foundIndex = UnityEngine.Random.Range(0, validLoadingViewTipsList.Count);
            var selectedTipsLV = validLoadingViewTipsList[foundIndex];
            selectedTipsLV.Init(
            () =>
            {
                tipsImage.enabled = true;

                // When default textures are present they take priority over the downloaded image.
                // If LoadImage cannot decode the bytes, it returns false and the previous texture
                // stays.
                if (CheckShowDefaultTips())
                {
                    ShowDefaultTips();
                }
                else if (TipsTexture.LoadImage(selectedTipsLV.GetBinary()))
                {
                    tipsImage.texture = TipsTexture;
                }
                // The entry is cleared and the flag reset on both the success and the error path,
                // so the next timer tick can load again.
                selectedTipsLV.Clear();
                isLoadingTipsTexture = false;
                onCompleted?.Call();
            },
            error =>
            {
                Debug.LogError("loading view tips error: " + error);
                isLoadingTipsTexture = false;
                selectedTipsLV.Clear();
                onCompleted?.Call();
            }
            );
            }

            // バナー画像
            var validBannerLVs = targetList.FindAll(lv => lv.IsInPeriod(period) && lv.GetImageType() == Model.LoadingViewModel.ImageType.banner);

            if (validBannerLVs != null && validBannerLVs.Count > 0)
            {
                foundIndex = UnityEngine.Random.Range(0, validBannerLVs.Count);
                var selectedBannerLV = validBannerLVs[foundIndex];


                //　バナー画像
                selectedBannerLV.Init
                (
                    () =>
                    {
                        bannerImage.enabled = true;
                        if (bannerTexture.LoadImage(selectedBannerLV.GetBinary()))
                        {
                            bannerImage.texture = bannerTexture;
                        }
                        selectedBannerLV.Clear();
                    },
                    error =>
                    {
                        Debug.LogError("loading view banner error: " + error);
                        selectedBannerLV.Clear();
                    }
                );
            }
        }

        private bool CheckShowDefaultTips()
        {
            return defaultTexture != null && defaultTexture.Length > 0 && defaultTexture[textureIndex] != null;
        }

        /// <summary>
        /// Shows the current default image and then advances the index. With 3 images the order is
        /// 0, 1, 2; after that it goes back to 0 when isLoop is set and otherwise stays on 2.
        /// </summary>
        private void ShowDefaultTips()
        {
            if (!CheckShowDefaultTips()) return;

            tipsImage.texture = defaultTexture[textureIndex];
            if (defaultTexture.Length > textureIndex + 1)
            {
                textureIndex++;
            }
            else
            {
                if (isLoop)
                {
                    textureIndex = 0;
                }
            }
        }

        /// <summary>
        /// Returns at once while loadingViewList has never been set. Disposing first keeps repeated
        /// calls from stacking timers or click handlers.
        /// </summary>
        private void StartObservable()
        {
            if (loadingViewList == null) return;

            Dispose();
            // The first reload happens 7 seconds after subscribing; each tick is dropped if the
            // previous tips load has not finished.
            disposeUpdateTex = Observable.Interval(TimeSpan.FromMilliseconds(7000)).
                Subscribe(_ =>
                {
                    LoadTipsTexture(null, TipsImageCondition.Normal);
                });

            //Push
            var trigger = gameObject.GetComponent<ObservableEventTrigger>();
            if(trigger == null)trigger = gameObject.AddComponent<ObservableEventTrigger>();

            disposeEffect = trigger.OnPointerClickAsObservable().Subscribe((PointerEventData eventData) =>
                {
                    // The controller is looked up lazily and kept once found; until then every
                    // click searches the scene again.
                    if(loadingPunyu == null)
                    {
                        loadingPunyu = FindObjectOfType<LoadingPunyuController>();
                    }
                    if(loadingPunyu != null)
                    {
                        loadingPunyu.StartUpdatePunyuEffect();
                    }
                });
        }
        #endregion

        /// <summary>
        /// Cancels the subscriptions, destroys the runtime tips texture, sets the cover's alpha
        /// back to 1 and destroys the first Image under panel, then asks Unity to unload
        /// unreferenced assets.
        /// </summary>
        private void OnDestroy()
        {
            Dispose();
            // メモリ開放
            if (_texture != null)
            {
                DestroyImmediate(_texture);
                _texture = null;
            }
            if(cover != null)
            {
                cover.CoverCanvasGroup.alpha = 1;
            }
            if(panel != null)
            {
                var image = panel.GetComponentInChildren<UnityEngine.UI.Image>();
                if (image != null)
                {
                    DestroyImmediate(image);
                    image = null;
                }
            }
            Resources.UnloadUnusedAssets();
        }

        private void Preload()
        {
            StartCoroutine(InnerPreload());
        }

        /// <summary>
        /// Walks loadingViewList one entry at a time. Entries whose VersionCheck returns true are
        /// skipped; every other entry is initialised, and the walk waits for either callback before
        /// moving on.
        /// </summary>
        private IEnumerator InnerPreload()
        {
            foreach(var view in loadingViewList)
            {
                if (view.VersionCheck())
                {
                    continue;
                }
                else
                {
                    var complete = false;
                    view.Init(
                        () =>
                        {
                            complete = true;
                        },
                        error =>
                        {
                            complete = true;
                        }
                    );
                    yield return new WaitUntil(() => complete);
                }
            }
        }

        /// <summary>
        /// Does nothing while the object is inactive; showing uses the transition's defaults, and
        /// hiding is animated.
        /// </summary>
        public void ToggleBGAppearance(bool isActive)
        {
            if (!gameObject.activeSelf)
            {
                return;
            }

            if (isActive)
            {
                backgroundTransition.Show();
            }
            else
            {
                backgroundTransition.Hide(true);
            }
        }
    }
}
