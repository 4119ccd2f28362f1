/*
 * Shows one album's detail as an overlay panel built on CoordinateAlbumListItemDetailBase: a clone
 * of the list item or snap cell, the album's manekin, and a scrollable list of its outfit items.
 * Create makes a single instance from a prefab and runs Init, which parents it to the overlay
 * canvas, clones the source object and starts the manekin and the download. When the detail
 * arrives the item list is built, and the scroll content is sized two frames later. DestroyWithOut
 * plays a slide-out animation before Destroy releases the manekin and removes the object.
 */
namespace Selririx.Pocoran.Controller {
    using System.Collections;
    using System.Collections.Generic;
    using Selririx.Framework;
    using Selririx.Pocoran.Brains;
    using Selririx.Pocoran.Controllers.Common;
    using Selririx.Pocoran.Dao;
    using Selririx.Pocoran.Manager;
    using Selririx.Pocoran.Managers;
    using Selririx.Pocoran.Model;
    using Selririx.Pocoran.Models;
    using Selririx.Pocoran.Util;
    using Selririx.Pocoran.Utils;
    using UnityEngine;
    using UnityEngine.UI;

    public class CoordinateAlbumProfile : CoordinateAlbumListItemDetailBase {
        #region インスペクタ参照
        /// <summary>
        /// Offsets used only for snap views by SetupSnapObject: the clone's anchored position, the
        /// background and like-count shifts, an addition to posManekin, and the avatar image scale.
        /// </summary>
        public Vector2 posAnchorSnap = new Vector2(0, -384);
        public Vector3 posBgAddSnap = new Vector3(0, -16, 0);
        public Vector3 posLikeAddSnap = new Vector3(0, 20, 0);
        public Vector3 posManekinAddSnap = new Vector3(30, -15, 0);
        public Vector3 scaleAvatarSnap = new Vector3(1.1f, 1.1f, 1.0f);
        public AvatarItemPlacementConfirmPopupController avatarPopupPrefab;
        public GameObject rootObject;
        public GameObject bgObject;
        public ScrollRect scrollRect;
        #endregion

        #region インスペクタ以外
        AvatarItemPlacementConfirmPopupController avatarPopup;
        OutfitItemList outfitList;
        Canvas currentCanvas;
        Animation playAnim;
        /// <summary>
        /// Frames left before SetupScroll runs; 0 means none is pending.
        /// </summary>
        int afterSetupFrame;
        #endregion
        /// <summary>
        /// Set by the placement popup's callback and checked by IsBusy.
        /// </summary>
        bool moveWait;
        /// <summary>ハート付きコメント用</summary>
        CoordeSnapTwoCell snapCell;
        /// <summary>
        /// Set by Create, cleared by Destroy and read by Instance.
        /// </summary>
        static CoordinateAlbumProfile inst;
        #region プロパティ
        public static CoordinateAlbumProfile Instance
        {
            get { return inst; }
        }
        #endregion

        #region static

        public static CoordinateAlbumProfile Create(long outfit_album_id, GameObject part, GameObject snap = null)
        {
            // When a panel already exists, the arguments are ignored and the existing panel is
            // returned without running Init again.
            if (inst == null) {
                inst = Instantiate(Resources.Load<CoordinateAlbumProfile>("Prefabs/Common/CoordinateAlbumProfile"));
                inst.Init(outfit_album_id, part, snap);
            }
            return inst;
        }

        /// <summary>
        /// Returns true whenever a panel exists, even when DestroyAfterOut declines to start the
        /// exit because something is busy.
        /// </summary>
        public static bool DestroyWithOut()
        {
            if (inst != null) {
                inst.DestroyAfterOut();
                return true;
            }
            return false;
        }

        public static void Destroy()
        {
            if (inst != null) {
                // Calls this class's Release, which also releases the texture cache and clears
                // references, before the object is destroyed.
                inst.Release();
                GameObject.Destroy(inst.gameObject);
                inst = null;
            }
        }
        #endregion

        #region ライフイベント
        void Update()
        {
            // Counts down once per Update. When set to 2 as the list is created, it reaches 0 on
            // the second following Update, which runs SetupScroll once.
            if (this.afterSetupFrame > 0) {
                this.afterSetupFrame--;
                if (this.afterSetupFrame == 0) {
                    this.SetupScroll();
                }
            }
        }

        public override bool IsBusy()
        {
            return this.downloadWait || this.moveWait;
        }

        private void OnDisable()
        {
            this.Release();
        }
        #endregion

        #region 機能
        /// <summary>
        /// Hides the base Release, so this version runs only when called through this type, as
        /// Destroy and OnDisable do. The manekin is returned with false, its texture cache released
        /// and the reference cleared, so a second call skips it.
        /// </summary>
        new public void Release()
        {
            if (this.manekinProfile != null) {
                this.manekinProfile.ReturnManekin(false);
                this.manekinProfile.Manekin.TextureController.ReleaseTextureCache();
                this.manekinProfile = null;
            }
            this.snapCell = null;
            this.avatarRect = null;
        }

        public void DestroyAfterOut()
        {
            // Leaving is refused while downloading, once the placement popup has set moveWait, or
            // while the snap cell is busy; the caller has to try again.
            if (this.IsBusy()) {
                return;
            }
            if (this.snapCell != null && this.snapCell.IsBusy()) {
                return;
            }
            // playAnim is set as soon as the exit starts, so repeated calls start the animation
            // only once.
            if (this.playAnim == null) {
                StartCoroutine(this.PlayOutAnim(CoordinateAlbumProfile.Destroy));
            }
        }
        private IEnumerator PlayOutAnim(System.Action func)
        {
            // Input to the panel is blocked while it slides out, and func runs only after the
            // animation has stopped playing.
            this.GetComponent<CanvasGroup>().blocksRaycasts = false;
            this.playAnim = this.rootObject.GetComponent<Animation>();
            this.playAnim.Play("SubMenu_Slide_Out");
            while (this.playAnim.isPlaying)
            {
                yield return null;
            }
            func();
        }
        #endregion

        #region 準備
        /// <summary>
        /// 準備
        /// </summary>
        /// <param name="outfit_album_id"></param>
        /// <param name="part"></param>
        public void Init(long outfit_album_id, GameObject part, GameObject snap = null)
        {
            // Parenting comes first so the clone and manekin are set up under the overlay canvas.
            // A list part takes precedence over a snap.
            this.SetupCanvas();
            if(part) {
                this.SetupPartObject(part, this.bgObject);
            }else if(snap) {
                // Must run before SetupManekin because it adds posManekinAddSnap to posManekin,
                // which Download reads when showing the manekin.
                this.SetupSnapObject(snap);
            }

            this.SetupManekin(
                outfit_album_id,
                this.bgObject,
                (albumDetailInfo) => {
                    // 着せ替えリストを表示する
                    this.CreateOutfitList(albumDetailInfo.outfit);
                    // SetupScroll is not called here; Update runs it two frames later.
                    this.afterSetupFrame = 2;
                }
            );

            if(this.coordinateUIPart != null) {
                // Only a cloned list part supplies this button. Pressing it hides the manekin and
                // starts the exit.
                this.coordinateUIPart.ResetCommentButton(() => {
                    // 非表示
                    this.manekinProfile.HideManekin();
                    // コメント表示前のプロフィール状態に戻す
                    DestroyWithOut();
                });
            }
        }

        private bool SetupCanvas()
        {
            // Returns false and leaves the panel unparented when the overlay manager has no
            // Canvas.
            this.currentCanvas = OverlayCanvasManager.Instance.GetComponent<Canvas>();
            if (this.currentCanvas != null) {
                this.transform.SetParent(this.currentCanvas.transform, false);
                return true;
            }
            return false;
        }
        #endregion


        /// <summary>
        /// 着せ替え一覧表示
        /// </summary>
        private void CreateOutfitList(UserOutfit outfit)
        {
            // 着せ替えを表示
            this.outfitList = OutfitItemList.CreateCommon(
                        "OutfitItemListAlbum",
                        outfit,
                        this.scrollRect.content.transform,
                        this.OpenAvaterItemPopup,
                        () => true);
        }

        /// <summary>
        /// スクロールリストを設定する
        /// </summary>
        void SetupScroll()
        {
            // Sets the content height to how far the last line reaches beyond the viewport.
            // Example: a last line at y -900 with height 200 and list scale 0.5 reaches 1000, and
            // a 600-high scroll rect gives a content height of 400. A list that fits gives 0.
            // outfitList must already exist.
            float height = 0.0f;
            {
                TabItemLineController last = this.outfitList.GetLineLast();
                Vector3 pos = last.transform.localPosition;
                height = Mathf.Abs(pos.y);
                height += last.GetRectTransform().sizeDelta.y * this.outfitList.GetRectTransform().localScale.y;
                height = Mathf.Max(height - Mathf.Abs(this.scrollRect.GetRectTransform().sizeDelta.y), 0);
            }
            {
                RectTransform content = this.scrollRect.content;
                content.sizeDelta = new Vector2(content.sizeDelta.x, height);
            }
        }

        #region コメントオープン時
        /// <summary>
        /// コメント情報表示時に着せ替え情報を表示する
        /// </summary>
        private void SetupSnapObject(GameObject snap)
        {
            // The clone is anchored at the top centre of bgObject and offset by posAnchorSnap.
            GameObject copy = Instantiate(snap);
            copy.transform.SetParent(bgObject.transform, false);
            RectTransform rectCopy = copy.GetComponent<RectTransform>();
            rectCopy.anchorMax = new Vector2(0.5f, 1f);
            rectCopy.anchorMin = new Vector2(0.5f, 1f);
            rectCopy.anchoredPosition = posAnchorSnap;

            snapCell = copy.GetComponent<CoordeSnapTwoCell>();
            snapCell.SetupCopy(snap.GetComponent<CoordeSnapTwoCell>());
            snapCell.rootHeader.SetActive(true);

            //背景を横長に変更
            snapCell.imageBg.gameObject.SetActive(false);
            RectTransform rectBg = snapCell.imageBg.rectTransform;
            rectBg.localPosition += posBgAddSnap;

            //ハートマークを調整
            snapCell.textLikeCount.transform.localPosition += posLikeAddSnap;

            //アバターテクスチャを調整
            avatarRect = snapCell.imageAvatar.rectTransform;
            avatarRect.localScale = scaleAvatarSnap;

            //着せ替えリストを調整
            posManekin += posManekinAddSnap;
        }

        #endregion

        #region 着替え変更
        /// <summary>
        /// 着替えを変更した際
        /// </summary>
        private void OpenAvaterItemPopup(TabBaseItemController item)
        {
            // Ignored while a placement popup is open, while this panel is busy, or while an
            // outfit change is being applied.
            if (this.avatarPopup != null || this.IsBusy()) {
                return;
            }
            if(CoordinateAlbumOkigae.IsBusyOkigae()) {
                return;
            }

            DateTimeManager time = ApplicationMonoBehaviour<DateTimeManager>.Instance;
            time.GetTime((now) => {
                // The popup is created only once the current time arrives, and that time is passed
                // to SetInfo. A time error opens nothing.
                this.avatarPopup = SingletonMonoBehaviour<PopupManager>.Instance.Create(this.avatarPopupPrefab);

                this.avatarPopup.SetInfo(item.master.GetItemId(), () => {
                    // Sets moveWait, which makes IsBusy true for this panel.
                    this.moveWait = true;
                }, this.CloseAvaterItemPopup, now);

            }, (ex) => {
                Debug.LogError("OpenAvaterItemPopup GetTime() error");
            });
        }

        private void CloseAvaterItemPopup()
        {
            // Clearing the reference lets OpenAvaterItemPopup open a new popup.
            if (avatarPopup != null) {
                avatarPopup.Close();
                this.avatarPopup = null;
            }
        }

        #endregion

    }
}
