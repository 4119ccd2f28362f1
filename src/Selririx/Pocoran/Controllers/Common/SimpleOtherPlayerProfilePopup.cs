/*
 * Fills a read-only overlay popup showing another player's outfit album: name, level, ID, title,
 * like count and avatar image. The image comes from a passed texture or is downloaded from the
 * album URL. A like button is added only when albums are enabled and the profile isn't the
 * viewer's. The 3D mannequin controller arrives by callback, is shown over the image after the
 * open animation, and is returned before the popup is destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Models;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace Selririx.Pocoran.Controllers.Common
{
    /// <summary>
    /// プロフィール画面をControllerを通した場合などに素の見た目のみ出力する場合に使用します
    /// </summary>
    public class SimpleOtherPlayerProfilePopup : PopupOverlayBase
    {
        public RawImage imgAvatar;
        public Text txtName;
        public Text txtLevel;
        public Text txtUserId;
        public Text likeCount;
        public Text txtTitle;
        public GameObject likeButtonPos;
        ManekinProfileController manekinProfileController;

        [SerializeField]
        private GameObject likeLevelLabelNode;
        LikeLevelLabelController likeLevelLabelController;

        protected override bool isUIOverlay { get { return true; } }

        public void SetInfo(OtherUserSimpleProfile profile, SpecifiedOutfitAlbum specifiedOutfitAlbum, Action onClosedAction, Action onLikeAction, Texture avatarImg = null)
        {
            // The popup sits on "ui_high" at order 30, and the mannequin gets order 35 so it draws
            // above the popup canvas.
            overlayPopupCanvasManager.ChangeSortingLayer("ui_high");
            overlayPopupCanvasManager.Canvas.sortingOrder = 30;

            ManekinProfileManager.Instance.GetManekinProfileController((ctrl) =>
            {
                manekinProfileController = ctrl;
                manekinProfileController.manekinSortingLayerName = "ui_high";
                manekinProfileController.manekinSortingOrder = overlayPopupCanvasManager.Canvas.sortingOrder + 5;
                manekinProfileController.HideManekin();

                manekinProfileController.SetOtherAvatar(profile.userAccountId, specifiedOutfitAlbum.outfit, specifiedOutfitAlbum.outfitAlbumId);
            }, true);
            
            txtName.text = profile.name;
            txtLevel.text = "Lv." + profile.level;
            txtUserId.text = "ID:" + profile.friendId;
            txtTitle.text = specifiedOutfitAlbum.title;
            likeCount.text = specifiedOutfitAlbum.totalLikeCount.ToString();


            // Shared by both image paths: it sets a fixed size and reveals the image once a
            // texture is assigned.
            Action avatarImgLoadedCallback = () =>
            {
                imgAvatar.rectTransform.sizeDelta = new Vector2(706.5f, 706.5f);
                imgAvatar.enabled = true;
                imgAvatar.gameObject.SetActive(true);
            };
            if (avatarImg == null)
            {
                // Only the first response is used; LoadImage resizes the 0×0 texture to the
                // downloaded image.
                ObservableWWW.GetAndGetBytes(specifiedOutfitAlbum.url).FirstOrDefault().Subscribe((x) =>
                {
                    var tex = new Texture2D(0, 0, TextureFormat.ARGB32, true);
                    tex.LoadImage(x);
                    imgAvatar.texture = tex;
                    avatarImgLoadedCallback();
                });
            }
            else
            {
                imgAvatar.texture = avatarImg;
                avatarImgLoadedCallback();
            }

            if (Managers.ServerMasterManager.Instance.SystemConfig.outfitAlbum && profile.userAccountId != Models.UserSettings.GetId())
            {
                // いいねボタンの生成
                LikeButtonController.CreateLikeButton(likeButtonPos).SetInfo(
                    specifiedOutfitAlbum.outfitAlbumId,
                    specifiedOutfitAlbum.IsNonLiked, null,
                    (e) => 
                    { 
                        // On failure the like is rolled back and the text refreshed, e.g. 12 shown
                        // as 13 after the tap returns to 12.
                        if (e != null) 
                        {
                            // いいねAPIでエラー処理を行う場合はステータスを戻す
                            specifiedOutfitAlbum.RestoreStatusLiked();
                            specifiedOutfitAlbum.CountDownLikeCount();
                            this.likeCount.text = specifiedOutfitAlbum.totalLikeCount.ToString();
                        }
                    },
                    () => 
                    {
                        // ステータスを更新してからいいねボタンの処理を行う

                        // Profile更新
                        specifiedOutfitAlbum.SetStatusLiked();
                        // The count rises before the request result is known; the error callback
                        // above undoes it.
                        specifiedOutfitAlbum.CountUpLikeCount();
                        this.likeCount.text = specifiedOutfitAlbum.totalLikeCount.ToString();

                        // Bumping the weekly count lets GetCurrentLikeLevel return the level that
                        // includes this like for the label refresh.
                        profile.weeklyLikeCount += 1;

                        // このポップアップの中のLabelの更新
                        likeLevelLabelController.LoadLikeLevelLabel(profile.GetCurrentLikeLevel());

                        if (onLikeAction != null)
                        {
                            onLikeAction();
                        }
                    },
                    null
                );
            }

            SetAction(onClosedAction);
            // Returns the shared mannequin and frees its texture cache so the next user of the
            // controller starts clean.
            onBeforeDestroyAction += () => {
                manekinProfileController.ReturnManekin(true);
                if (manekinProfileController.Manekin != null && manekinProfileController.Manekin.TextureController != null)
                {
                    manekinProfileController.Manekin.TextureController.ReleaseTextureCache();
                }
            };
            SetCoverClickedAction(onClosedAction);
            // The like callback above reads this field, but only when tapped, which is after this
            // assignment.
            likeLevelLabelController = LikeLevelLabelController.Create(likeLevelLabelNode.transform);

            likeLevelLabelController.LoadLikeLevelLabel(profile.GetCurrentLikeLevel());

            // Tapping the level label opens the level list with an empty close action.
            likeLevelLabelController.OnLabelClickAsObservable.Subscribe((c) => 
            {
                LikeLevelListPopupController.ShowPopup(() => { }, null);
            });

            Open();
            StartCoroutine(ShowManekin());

        }

        IEnumerator ShowManekin()
        {
            var anim = GetComponent<Animation>();
            // Waits for the popup's open animation to finish so the mannequin doesn't appear
            // mid-transition.
            yield return new WaitWhile(()=>anim.isPlaying);

            // ポップアップの表示が終わった後で表示する
            if (imgAvatar != null)
            {
                // The mannequin is placed under the image 238 units down, and the flat image is
                // hidden once the model is visible.
                manekinProfileController.ShowManekin(imgAvatar.transform, new Vector3(0f, -238f), () => {
                    imgAvatar.enabled = false;
                });
            }
        }
    }
}
