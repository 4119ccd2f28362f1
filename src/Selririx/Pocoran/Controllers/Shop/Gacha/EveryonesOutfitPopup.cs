/*
 * Builds the outfit-sample popup for one gacha series. SetInfo sets the canvas order and
 * background, fetches user outfit entries through EveryonesOutfitInfoDao, and on completion either
 * cancels or lays out tiles. InnerSetInfo instantiates up to eight
 * EveryonesOutfitAvatarContentsController tiles, the first two with mannequins. It then hooks up
 * the cancel actions and a destroy hook that returns each tile's mannequin. ShowPopup opens the
 * popup and asks each tile to show its mannequin once the opening animation ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Utils;
using Selririx.Framework;
using Selririx.Pocoran.Managers;
using UnityEngine;
using Selririx.Pocoran.Manager;
using UnityEngine.UI;
using UniRx;

namespace Selririx.Pocoran.Controllers.Shop.Gacha
{
    public class EveryonesOutiftPopup : PopupOverlayBase
    {
        private const int AvatarDisplayNum = 8;
        public EveryonesOutfitAvatarContentsController avatarContentsPrefab;
        public RectTransform avatarContentsPos;
        public UIImageItem popupBG;
        private List<EveryonesOutfitAvatarContentsController> avatarContentsControllerList = new List<EveryonesOutfitAvatarContentsController>();
        /// <summary>
        /// Shared by all tiles; true while one of them has a profile popup open.
        /// </summary>
        public bool isShowingSimpleProfile;

        public void SetInfo (long gachaSeriesId, Action onCancelAction)
        {
            overlayPopupCanvasManager.ChangeSortingLayer ("ui_high");
            // Order 20 sits below the tiles' mannequins, which use order 25 on the same layer.
            overlayPopupCanvasManager.Canvas.sortingOrder = 20;
            GetComponent<CanvasGroup> ().alpha = 0f;

            // The series id is padded to four digits, so 12 gives "0012_bg_outfit_sample_png"; the
            // background loads only when that asset bundle exists.
            string imgName = gachaSeriesId.ToString ("0000") + "_bg_outfit_sample_png";
            if (ApplicationMonoBehaviour<ServerMasterManager>.Instance.HasAssetBundle(imgName)) {
                popupBG.LoadFromAssetBundle(imgName, false, () => {
                    popupBG.spriteImage.type = Image.Type.Simple;
                    popupBG.spriteImage.SetNativeSize();
                });
            }

            var dao = new EveryonesOutfitInfoDao();
            Exception error = null;
            var userInfoList = new List<EveryonesOutfitUserInfo>();
            // Runs after both success and failure. The compressed images are registered with
            // UserAvatarTextureManager first, even on error; after that, an error cancels and
            // closes the popup instead of laying out tiles.
            Action onComplete = () => {
                foreach(var userInfo in userInfoList) {
                    ApplicationMonoBehaviour<UserAvatarTextureManager>.Instance.AddOutfitAlbumAvatarTexture(userInfo.specifiedOutfitAlbum.outfitAlbumId, new List<UserAvatarTexture>{userInfo.specifiedOutfitAlbum.compressedImage});
                }
                if (error != null) {
                    onCancelAction.Invoke ();
                    Close ();
                    return;
                }
                StartCoroutine (InnerSetInfo (userInfoList, onCancelAction));
            };

            // The success and error callbacks only record their results; all handling waits for
            // the completion callback.
            dao.GetInfo (gachaSeriesId, infoAry => {
                userInfoList = infoAry.ToList ();
            }, ex => {
                error = ex;
            }, () => {
                onComplete.Invoke ();
            });

            ColomeGAUtil.LogScreen ("EveryonesOutift:" + gachaSeriesId);
        }

        /// <summary>
        /// Fills slots in order and stops once the list runs out; with 3 entries, only the two
        /// mannequin tiles and one upper-row tile are created.
        /// </summary>
        private IEnumerator InnerSetInfo (List<EveryonesOutfitUserInfo> userInfoList, Action onCancelAction)
        {
            var userInfoIndex = 0;

            // 2マネキン
            for (int i = 0; i < 2; i++) {
                if (userInfoIndex > userInfoList.Count - 1) {
                    break;
                }
                // x is -198 for the first tile and 272 for the second; each mannequin tile is
                // followed by a one-frame wait.
                CreateAvatarContents (userInfoList [userInfoIndex], new Vector3 (-198f + 470f * i, 495f), new Vector3(-263f, 197f), true);
                yield return null;
                userInfoIndex++;
            }

            // 3マネキンx2
            for (int i = 0; i < 3; i++) {
                if (userInfoIndex > userInfoList.Count - 1) {
                    break;
                }
                // x steps by 335, giving -291, 44 and 379; the lower row below uses the same
                // columns at y -520.
                CreateAvatarContents (userInfoList [userInfoIndex], new Vector3 (-291f + 335f * i, -62f), new Vector3(-170f, 182.5f), false);
                userInfoIndex++;
            }
            for (int i = 0; i < 3; i++) {
                if (userInfoIndex > userInfoList.Count - 1) {
                    break;
                }
                CreateAvatarContents (userInfoList [userInfoIndex], new Vector3 (-291f + 335f * i, -520f), new Vector3(-170f, 182.5f), false);
                userInfoIndex++;
            }

            // Registered after the tiles exist, so destroying the popup returns each mannequin and
            // frees each downloaded texture.
            onBeforeDestroyAction += () => {
                foreach(var ctrl in avatarContentsControllerList) {
                    ctrl.ReturnManekin();
                }
            };
            SetAction (onCancelAction);
            SetCoverClickedAction (onCancelAction);
            StartCoroutine (this.ShowPopup ());
        }

        private void CreateAvatarContents (EveryonesOutfitUserInfo userInfo, Vector3 avatarPos, Vector3 likePos, bool isManekin)
        {
            var ctrl = Instantiate<EveryonesOutfitAvatarContentsController> (avatarContentsPrefab);
            ctrl.SetInfo (this, userInfo, avatarContentsPos, avatarPos, likePos, isManekin);
            avatarContentsControllerList.Add (ctrl);
        }

        /// <summary>
        /// Mannequins appear only after the opening Animation stops playing; ShowManekin returns at
        /// once for tiles without a mannequin.
        /// </summary>
        private IEnumerator ShowPopup ()
        {
            this.Open ();
            var anim = GetComponent<Animation> ();
            yield return new WaitWhile (() => anim.isPlaying);
            foreach (var ctrl in this.avatarContentsControllerList) {
                ctrl.ShowManekin ();
            }
        }
    }
}
