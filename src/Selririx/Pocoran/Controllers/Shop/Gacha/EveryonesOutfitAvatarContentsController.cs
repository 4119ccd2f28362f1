/*
 * Places one avatar tile of the outfit-sharing popup and wires it up. SetInfo parents and lays out
 * the tile, starts an image download for the outfit thumbnail, optionally borrows a mannequin
 * controller from ManekinProfileManager, and adds a like button for other users' albums.
 * ShowManekin must follow SetInfo; it waits until the mannequin controller arrives and then
 * displays it over the thumbnail. ReturnManekin releases both the downloaded texture and the
 * borrowed mannequin. Every tile shares the parent popup's isShowingSimpleProfile flag, so across
 * all tiles only one profile popup is opened at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Util;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controllers.Shop.Gacha
{
    public class EveryonesOutfitAvatarContentsController : CustomMonoBehaviour
    {
        public RawImage avatarThumbnail;
        public UICommonButton avatarThumbnailBtn;
        public RectTransform avatarFrameBG;
        public SimpleOtherPlayerProfilePopup profilePopupPrefab;
        public GameObject likeButtonPos;
        /// <summary>
        /// Owner popup; its isShowingSimpleProfile flag gates profile popups for all tiles.
        /// </summary>
        private EveryonesOutiftPopup everyonesOutfitPopup;
        /// <summary>
        /// Stays null until the asynchronous GetManekinProfileController callback runs;
        /// InnerShowManekin and the download callback both depend on that.
        /// </summary>
        private ManekinProfileController manekinProfileController;
        private bool isManekinProfileEnabled;

        private LikeButtonController likeBtnCtrl;

        private const float ManekinProfileScaleValue = 1.1f;
        private const float AvatarImageScaleValue = 0.8f;

        /// <summary>
        /// Lays the tile out inside parent at avatarContentsPos; isManekinProfileEnabled chooses
        /// the larger mannequin layout (scale 1.1, 450x565 frame) over the plain thumbnail layout
        /// (scale 0.8, 292x380 frame).
        /// </summary>
        public void SetInfo(EveryonesOutiftPopup everyonesOutfitPopup, EveryonesOutfitUserInfo userInfo, RectTransform parent, Vector3 avatarContentsPos, Vector3 likeBtnPos, bool isManekinProfileEnabled)
        {
            this.everyonesOutfitPopup = everyonesOutfitPopup;
            this.isManekinProfileEnabled = isManekinProfileEnabled;

            this.transform.SetParent(parent);
            this.transform.localPosition = avatarContentsPos;
            this.transform.localScale = Vector3.one;
            if (isManekinProfileEnabled) {
                // The callback may run after the rest of SetInfo has finished. It keeps the
                // mannequin hidden until ShowManekin and puts it on ui_high at order 25, above the
                // popup's order 20. It also moves the profile-opening tap from the thumbnail
                // button to the mannequin itself.
                SingletonMonoBehaviour<ManekinProfileManager>.Instance.GetManekinProfileController((ctrl) => {
                    manekinProfileController = ctrl;
                    ctrl.HideManekin();
                    ctrl.manekinSortingLayerName = "ui_high";
                    ctrl.manekinSortingOrder = 25;
                    ctrl.SetOtherAvatar(userInfo.profile.userAccountId, userInfo.specifiedOutfitAlbum.outfit, userInfo.specifiedOutfitAlbum.outfitAlbumId);
                    ctrl.ScaleUpManekin(ManekinProfileScaleValue);
                    ctrl.SetManekinTappedCallback(() => {
                        this.CreateSimpleOtherUserProfile(userInfo, () => {
                            this.everyonesOutfitPopup.isShowingSimpleProfile = false;
                        });
                    });
                    this.avatarThumbnailBtn.enabled = false;
                });
            }

            var avatarThumbTrans = this.avatarThumbnail.rectTransform;
            if (isManekinProfileEnabled) {
                avatarThumbTrans.localScale = new Vector3(ManekinProfileScaleValue, ManekinProfileScaleValue, ManekinProfileScaleValue);
                this.avatarFrameBG.localPosition = new Vector3(-36f, 0f);
                this.avatarFrameBG.sizeDelta = new Vector2(450f, 565f);
            }
            else {
                avatarThumbTrans.localScale = new Vector3(AvatarImageScaleValue, AvatarImageScaleValue, AvatarImageScaleValue);
                this.avatarFrameBG.localPosition = new Vector3(-47f, 0f);
                this.avatarFrameBG.sizeDelta = new Vector2(292f, 380f);
            }
            // Kept hidden until the download completes, so an empty image is never drawn.
            this.avatarThumbnail.enabled = false;
            ObservableWWW.GetAndGetBytes(userInfo.specifiedOutfitAlbum.url)
                .FirstOrDefault()
                .Subscribe(x =>
                {
                    // A 0x0 texture is enough because LoadImage resizes it to the decoded image.
                    var avatarTex = new Texture2D(0, 0, TextureFormat.ARGB32, true);
                    avatarTex.LoadImage(x);

                    avatarThumbnail.texture = avatarTex;
                    avatarThumbTrans.sizeDelta = new Vector2(706.5f, 706.5f);
                    if (isManekinProfileEnabled) {
                        // In mannequin mode the thumbnail is revealed only if the controller has
                        // already arrived and is not displaying the mannequin; otherwise the
                        // mannequin covers this spot and the thumbnail stays hidden.
                        if (manekinProfileController != null && manekinProfileController.isShowingManekin == false) {
                            this.avatarThumbnail.enabled = true;
                            this.avatarThumbnailBtn.SetAction(_ =>
                            {
                                this.CreateSimpleOtherUserProfile(userInfo, () =>
                                {
                                    this.everyonesOutfitPopup.isShowingSimpleProfile = false;
                                });
                            });
                        }
                    }
                    else {
                        this.avatarThumbnail.enabled = true;
                        this.avatarThumbnailBtn.SetAction(_ =>
                        {
                            this.CreateSimpleOtherUserProfile(userInfo, () =>
                            {
                                this.everyonesOutfitPopup.isShowingSimpleProfile = false;
                            });
                        });
                    }
                })
                .AddTo(this.gameObject);

            // No like button is made for the viewer's own album or when the outfit album feature
            // is off in the server config.
            if(ApplicationMonoBehaviour<ServerMasterManager>.Instance.SystemConfig.outfitAlbum && userInfo.profile.userAccountId != UserSettings.GetId()) {
                likeButtonPos.transform.localPosition = likeBtnPos;
                this.likeBtnCtrl = LikeButtonController.CreateLikeButton (likeButtonPos);
                // The parameterless callback records a like locally: liked status, the album count
                // and the owner's weekly count. The callback taking e rolls back the status and
                // the album count when e is non-null.
                this.likeBtnCtrl.SetInfo (userInfo.specifiedOutfitAlbum.outfitAlbumId, userInfo.specifiedOutfitAlbum.IsNonLiked, null, (e) => {
                    if (e != null) {
                        userInfo.specifiedOutfitAlbum.RestoreStatusLiked ();
                        userInfo.specifiedOutfitAlbum.CountDownLikeCount ();
                    }
                }, () => {
                    userInfo.specifiedOutfitAlbum.SetStatusLiked();
                    userInfo.specifiedOutfitAlbum.CountUpLikeCount();
                    userInfo.profile.weeklyLikeCount ++;
                }, "snap");
            }
        }

        /// <summary>
        /// Does nothing for plain thumbnail tiles, so the popup can call it on every tile.
        /// </summary>
        public void ShowManekin()
        {
            if (!isManekinProfileEnabled) {
                return;
            }
            StartCoroutine(InnerShowManekin ());
        }

        private IEnumerator InnerShowManekin ()
        {
            // Polls each frame until SetInfo's asynchronous callback has stored the controller.
            yield return new WaitWhile(() => manekinProfileController == null);
            // Anchors the mannequin to the thumbnail's transform, offset 238 units down, and hides
            // the thumbnail once the mannequin is up so the two are not drawn together.
            this.manekinProfileController.ShowManekin(this.avatarThumbnail.transform, new Vector3(0f, -238f), () =>
            {
                this.avatarThumbnail.enabled = false;
            });
        }

        /// <summary>
        /// Runs from the popup's destroy hook. The texture is destroyed in both modes; the
        /// mannequin steps run only if a controller was obtained.
        /// </summary>
        public void ReturnManekin()
        {
            // Texture削除
            if (this.avatarThumbnail != null && this.avatarThumbnail.texture != null) {
                Destroy (this.avatarThumbnail.texture);
                this.avatarThumbnail.texture = null;
            }
            // Manekinを元の位置に戻す
            if (!isManekinProfileEnabled || this.manekinProfileController == null) {
                return;
            }

            if (manekinProfileController.Manekin != null && manekinProfileController.Manekin.TextureController != null)
            {
                manekinProfileController.Manekin.TextureController.ReleaseTextureCache();
            }
            this.manekinProfileController.ReturnManekin();
        }

        /// <summary>
        /// Checks and then sets the shared flag before creating the popup. closeCallback has to
        /// clear the flag again, as both callers in this file do; otherwise no later profile can
        /// open from any tile.
        /// </summary>
        public void CreateSimpleOtherUserProfile(EveryonesOutfitUserInfo userInfo, Action closeCallback = null) {
            if(this.everyonesOutfitPopup.isShowingSimpleProfile) {
                return;
            }
            this.everyonesOutfitPopup.isShowingSimpleProfile = true;
            var popup = SingletonMonoBehaviour<PopupManager>.Instance.CreateOnPopupOverlay<SimpleOtherPlayerProfilePopup>(this.profilePopupPrefab);
            popup.overlayPopupCanvasManager.ChangeSortingLayer ("ui_high");
            // The second callback hides this tile's like button; the thumbnail texture is handed
            // over so the profile can show the same image.
            popup.SetInfo(userInfo.profile, userInfo.specifiedOutfitAlbum, closeCallback, () => {
                if(this.likeBtnCtrl != null) {
                    this.likeBtnCtrl.HideLikeButton ();
                }
            }, this.avatarThumbnail.texture);
        }
    }
}
