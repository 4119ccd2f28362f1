/*
 * Drives the avatar thumbnail, date header and editable title balloon of one coordinate list item.
 * Bind attaches the CoordinateModel, subscribing to title edits on the first call and only
 * refreshing on later calls. UpdateView copies the model into the UI and drops a loaded image when
 * the thumbnail URL has changed. The owner starts the thumbnail download with StartLoadAvatarImage
 * through a TextureCache; the two loading flags keep a load from starting twice and decide whether
 * UnLoadAvatarImage releases a cache entry. The title field stays hidden until the image arrives,
 * and ResizeTitleInput keeps its height between the serialized base and max, expanding to max
 * while focused.
 */
using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Utils;
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
    public class CoordinateListItemAvatarPart : MonoBehaviour
    {
        #region variables

        private const int MAX_AVATARIMAGE_RETRY = 3;

        /// <summary>
        /// Lower and upper bounds, in UI units, for the title field height chosen by
        /// ResizeTitleInput.
        /// </summary>
        [SerializeField]
        private float titleTextHeightBase = 120;

        [SerializeField]
        private float titleTextHeightMax = 295;

        [SerializeField]
        private Color activeBackgroundColor;

        [SerializeField]
        private RawImage avatarImage;

        [SerializeField]
        private GameObject avatarImageLoadingPrefab;

        [SerializeField]
        private Text headerText;

        [SerializeField]
        private InputField titleText;

        [SerializeField]
        private GameObject titleTextBaroon;

        /// <summary>
        /// Set in Bind or BindCopy; ResizeTitleInput and Update use it, so one of those must have
        /// run first.
        /// </summary>
        private RectTransform titleTextRcTrans;

        /// <summary>
        /// Last focus state seen by Update, used so it reacts only when focus changes.
        /// </summary>
        private bool isTitleTextFocused;

        private bool isHostUser;

        private CoordinateModel model;

        /// <summary>
        /// URL of the texture that is loaded or being loaded; UpdateView and the load callback
        /// compare against it to detect a changed thumbnail.
        /// </summary>
        private string avatarImagelUrl;

        [SerializeField]
        private GameObject avatarImageLoading;

        /// <summary>
        /// Together these track idle, loading and loaded; IsNeedLoadAvatarImage is true only when
        /// both are false.
        /// </summary>
        private bool isAvatarImageLoaded;
        private bool isAvatarImageLoading;

        private TextureCache texCache;

        /// <summary>
        /// Emits this part and the new title after an edited title has been sent to the local DB
        /// record.
        /// </summary>
        public readonly Subject<Tuple<CoordinateListItemAvatarPart, string>> OnTitleEdit = new Subject<Tuple<CoordinateListItemAvatarPart, string>>();

        #endregion variables

        public CoordinateModel Model
        {
            get
            {
                return model;
            }
        }

        public bool IsNeedLoadAvatarImage
        {
            get
            {
                return !isAvatarImageLoaded && !isAvatarImageLoading;
            }
        }

        public bool IsAvatarImageLoaded
        {
            get
            {
                return isAvatarImageLoaded;
            }
        }

        #region unity lifecycle

        private void Awake()
        {
            CreateAvatarLoading();
        }

        #endregion unity lifecycle

        /// <summary>
        /// Needs a bound model. A different thumbnailUrl unloads the current image first, so
        /// IsNeedLoadAvatarImage turns true again and the owner can start a new load.
        /// </summary>
        public void UpdateView()
        {
            if (avatarImagelUrl != model.thumbnailUrl)
            {
                UnLoadAvatarImage();
            }

            avatarImagelUrl = model.thumbnailUrl;

            // Formatted as year, month, day and 24-hour time with Japanese unit marks.
            headerText.text = model.changedAt.ToString("yyyy年MM月dd日 HH:mm");

            // A null or empty title shows a fixed placeholder text instead.
            if (string.IsNullOrEmpty(model.title))
            {
                titleText.text = "お着替えしたよ。";
            }
            else
            {
                titleText.text = model.title;
            }

            // Guests get a read-only, non-interactable field; for hosts only readOnly is cleared
            // here, and interactable keeps whatever value it had, for example after
            // SetTitleEditable(false).
            if (!isHostUser)
            {
                titleText.interactable = false;
            }
            titleText.readOnly = !isHostUser;

            ResizeTitleInput();
        }

        /// <summary>
        /// Both branches refresh the view; the stored model is replaced only when a different
        /// instance is passed.
        /// </summary>
        private void ReBind(CoordinateModel model)
        {
            if (this.model == model)
            {
                UpdateView();
            } 
            else
            {
                this.model = model;
                UpdateView();
            }
        }

        /// <summary>
        /// Called from Awake; does nothing when a loading indicator is already assigned in the
        /// Inspector, otherwise instantiates the prefab under this transform at the local origin.
        /// </summary>
        private void CreateAvatarLoading()
        {
            if (avatarImageLoading != null) return;

            avatarImageLoading = Instantiate(avatarImageLoadingPrefab);
            avatarImageLoading.transform.SetParent(this.transform);
            avatarImageLoading.transform.localScale = Vector3.one;

            RectTransform rt = avatarImageLoading.GetComponent<RectTransform>();
            rt.anchoredPosition = new Vector2(0, 0);

            avatarImageLoading.SetActive(true);
        }

        /// <summary>
        /// The first call, while no model is stored, wires the title edit stream; later calls only
        /// update the host flag and rebind, so the subscription is made once per instance.
        /// </summary>
        public void Bind(bool isHostUser, CoordinateModel model)
        {
            if(this.model != null)
            {
                this.isHostUser = isHostUser;
                ReBind(model);
                return;
            }

            this.isHostUser = isHostUser;
            this.model = model;

            // イベント貼り付け
            titleText.OnEndEditAsObservable()
                .Where(a => this.model.title != a)
                .Subscribe(@_ => {

                    Rdb rdb = ApplicationMonoBehaviour<Rdb>.Instance;

                    // 内容が変更されたら更新処理を実行
                    ResizeTitleInput();

                    // キャッシュ（非同期取得ではsubscribe処理終了時点で更新が間に合わなかった為）とDB情報のタイトルを変更
                    rdb.GetDataByKeyAsync<OutfitAlbumResponse>(this.model.id, (OutfitAlbumResponse obj) => {
                        OutfitAlbumResponse response = obj;

                        response.title = @_;

                        rdb.RegistrationDataAtLocalDB(response, true);
                    }, null);

                    OnTitleEdit.OnNext(Tuple.Create(this, @_));
                });

            titleTextRcTrans = titleText.gameObject.GetComponent<RectTransform>();

            // 読み込み前はRawImageの高さ準拠なため読み込み完了前は非表示化しておく
            titleText.gameObject.SetActive(false);
            // The field and its balloon stay hidden until the image load callback shows them.
            titleTextBaroon.SetActive(false);
            
            UpdateView();
        }

        /// <summary>
        /// Copies host flag and model from another part and wires this part's own title edit
        /// stream, but reports edits through the source's OnTitleEdit; unlike Bind it neither calls
        /// UpdateView nor hides the title.
        /// </summary>
        public void BindCopy(CoordinateListItemAvatarPart source)
        {
            this.isHostUser = source.isHostUser;
            this.model = source.Model;

            // イベント貼り付け
            titleText.OnEndEditAsObservable()
                .Where(a => this.model.title != a)
                .Subscribe(@_ => {

                    Rdb rdb = ApplicationMonoBehaviour<Rdb>.Instance;

                    // 内容が変更されたら更新処理を実行
                    ResizeTitleInput();

                    // キャッシュ（非同期取得ではsubscribe処理終了時点で更新が間に合わなかった為）とDB情報のタイトルを変更
                    rdb.GetDataByKeyAsync<OutfitAlbumResponse>(this.model.id, (OutfitAlbumResponse obj) => {
                        OutfitAlbumResponse response = obj;

                        response.title = @_;

                        rdb.RegistrationDataAtLocalDB(response, true);
                    }, null);

                    source.OnTitleEdit.OnNext(Tuple.Create(this, @_));
                });

            titleTextRcTrans = titleText.gameObject.GetComponent<RectTransform>();
        }

        public void SetHeaderText(string text)
        {
            this.headerText.text = text;
        }
        
        /// <summary>
        /// Sets readOnly and interactable together, unlike UpdateView, which may leave interactable
        /// untouched.
        /// </summary>
        public void SetTitleEditable(bool isEditable)
        {
            this.titleText.readOnly = !isEditable;
            this.titleText.interactable = isEditable;
        }

        /// <summary>
        /// Returns at once if an image is loaded or loading. The URL is captured at request time;
        /// if UpdateView changes it before the callback runs, the fetched texture is released and
        /// not shown. onLoadCompleted runs first in the callback, so it fires even for such a stale
        /// result.
        /// </summary>
        public void StartLoadAvatarImage(TextureCache texCache, Action onLoadCompleted = null)
        {
            if (isAvatarImageLoaded) return;
            if (isAvatarImageLoading) return;

            this.texCache = texCache;

            // プレイヤーが見づれぇ的なレビューあり
            avatarImage.enabled = false;

            isAvatarImageLoading = true;

            string requestUrl = avatarImagelUrl;

            texCache.Get(gameObject, avatarImagelUrl, (Texture2D tex) =>
            {
                // イベント終了
                if (onLoadCompleted != null)
                {
                    onLoadCompleted();
                }

                if (requestUrl != avatarImagelUrl)
                {
                    texCache.Release(requestUrl);
                    return;
                }

                avatarImage.texture = tex;
                avatarImage.enabled = true;

                avatarImageLoading.SetActive(false);

                // The button on the avatar is optional; when present, a tap opens the profile for
                // this model under the parent object, unless an outfit change is in progress.
                UICommonButton btn = avatarImage.GetComponent<UICommonButton>();
                if (btn != null)
                {
                    btn.SetAction(new Action<UICommonButton>(_ =>
                    {
                        if (CoordinateAlbumOkigae.IsBusyOkigae())
                        {
                            return;
                        }

                        // サムネイルであるアバターが押されたらプロフィール情報を表示する
                        Selririx.Pocoran.Controller.CoordinateAlbumProfile.Create(model.id, transform.parent.gameObject);
                    }));
                }
                
                // 指定した高さまで縮小
                titleTextRcTrans.sizeDelta = new Vector2(titleTextRcTrans.sizeDelta.x, titleTextHeightMax);

                // テキスト内容入力エリア表示 (再子機号指定しているためRawImageの表示完了を待ってから表示)
                titleText.gameObject.SetActive(true);
                titleTextBaroon.SetActive(true);

                // The field was set to max height before being shown; this shrinks it back to fit
                // its text.
                ResizeTitleInput();

                isAvatarImageLoaded = true;
                isAvatarImageLoading = false;
            });
        }

        /// <summary>
        /// Releases the cache entry only when a load was started or finished and both URL and cache
        /// are known. It then clears the texture, shows the spinner again and resets both flags so
        /// a new load can start.
        /// </summary>
        public void UnLoadAvatarImage()
        {
            if (avatarImagelUrl != null && texCache != null)
            {
                // 読み込み時点にURLが無い(null)場合は、開放ができないが開放をする状況も無いためNullチェック未実装
                if (!IsNeedLoadAvatarImage) // Texture削除チェック
                {
                    texCache.Release(avatarImagelUrl);
                }
            }

            if (avatarImage.texture != null)
            {
                avatarImage.texture = null;
                avatarImage.enabled = false;

                avatarImageLoading.SetActive(true);
            }

            isAvatarImageLoaded = false;
            isAvatarImageLoading = false;
        }

        /// <summary>
        /// Height is (1 + lineSpacing) × one-line height × line count + 40, clamped to the range
        /// titleTextHeightBase to titleTextHeightMax. With the defaults 120 and 295, a 30-unit line
        /// and no extra spacing: 2 lines give 100, raised to 120; 5 lines give 190; 10 lines give
        /// 340, cut to 295.
        /// </summary>
        private void ResizeTitleInput()
        {
            TextGenerator generator = new TextGenerator();
            string stri = titleText.text;
            Vector2 extents = titleTextRcTrans.rect.size;
            TextGenerationSettings setting = titleText.textComponent.GetGenerationSettings(extents);
            setting.generateOutOfBounds = false;

            // One-line height, measured with a single letter under the same settings.
            float fontSize = generator.GetPreferredHeight("A", setting);

            // Wrapping uses the field's current rect, so lineCount depends on its width at call
            // time.
            generator.Populate(stri, setting);
            float computedHeight = (1 + titleText.textComponent.lineSpacing) * fontSize * generator.lineCount + 30 /*陸砲パディング+フォントの正規化高さ分*/ + 10; // 狙って10足してる

            float minValue = Math.Min(titleTextHeightMax, computedHeight);
            titleTextRcTrans.sizeDelta = new Vector2(titleTextRcTrans.sizeDelta.x, Math.Max(titleTextHeightBase, minValue));
        }

        /// <summary>
        /// Releases any cached texture when the item is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            UnLoadAvatarImage();
        }

        /// <summary>
        /// Polls focus each frame and acts only on a change: gaining focus expands the field to
        /// full height so the input is not hidden, losing it shrinks the field to fit the text.
        /// </summary>
        private void Update()
        {
            if (titleText.isFocused != isTitleTextFocused)
            {
                isTitleTextFocused = titleText.isFocused;

                // フォーカスが当たった時、入力形体が隠されないように
                if (isTitleTextFocused)
                {
                    // 指定した高さまで拡大
                    titleTextRcTrans.sizeDelta = new Vector2(titleTextRcTrans.sizeDelta.x, Math.Max(titleTextHeightBase, titleTextHeightMax));
                }
                // フォーカスが外れたら、入力形体を元に戻す
                else
                {
                    ResizeTitleInput();
                }
            }
        }
    }

}
