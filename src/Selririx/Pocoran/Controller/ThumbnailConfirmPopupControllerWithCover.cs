/*
 * Confirmation popup with a cover that shows a user's circular avatar thumbnail and up to three
 * lines of text. SetInfo creates the thumbnail controller on first use and reuses it later. It
 * then loads the profile, sets the friend mark and texture, fills the texts, wires the actions and
 * opens the popup.
 */
using System;
using Selririx.Pocoran.Controllers.Common;
using UnityEngine;
using UnityEngine.UI;
using Selririx.Framework;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Controller
{

    /// <summary>
    /// AvatarView用のImage非表示をカバーポップアップ内に対応させたためのクラス
    /// </summary>
    public class ThumbnailConfirmPopupControllerWithCover : BasePopupWithCover
    {
        public GameObject avatarThumbnailNode = null;	// サムネイル表示のためのアバター表示を行うノード
        private AvatarCircleThumbnailController avatarCircleThumbnailController = null;
        public Button button;
        public Text mainText;
        public Text subText;
        public Text underText;

        public void SetInfo(UserProfile profile, Texture thumbTexture, bool isFriend, string mainText, string subText,
            Action positiveAction, Action cancelAction = null, string underText = null)
        {
            // Created under avatarThumbnailNode once; later calls reuse the same controller.
            if (avatarCircleThumbnailController == null)
            {
                avatarCircleThumbnailController = AvatarCircleThumbnailController.Create(avatarThumbnailNode.transform);
            }

            avatarCircleThumbnailController.Load(profile, 1, null, null, null);

            // フレンドマーク表示の切り替え
            avatarCircleThumbnailController.SetFriendMarkVisibility(isFriend);

            // サムネイルの表示
            avatarCircleThumbnailController.SetAvatarThumbnailImage(thumbTexture);

            this.mainText.text = mainText;
            this.subText.text = subText;
            // A null underText keeps whatever text the field already held.
            if (underText != null)
            {
                this.underText.text = underText;
            }

            // The cover is wired only when a cancel action is given; in SetAction, cancelAction
            // goes first and positiveAction second.
            if (cancelAction != null)
            {
                SetCoverClickedAction(cancelAction);
            }
            SetAction(cancelAction, positiveAction);
            Open();
        }
    }
}
