/*
 * Shows one user in the list of friends a gift can be sent to. Set fills the name, biography and
 * level texts and loads the avatar from the given gift user model. SetSelectAction wires the
 * select button so that a tap hands that same model back to the caller.
 */
using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Model.Gift;
using Selririx.Pocoran.Utils;
using System;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
    // プレゼントを送るフレンド一覧から使うフレンド表示部分
    public class FriendThumbnailSimpleController : UIMonoBehaviour
    {
        [SerializeField]
        GameObject avatarImageNode;
        [SerializeField]
        Text nameText;
        [SerializeField]
        Text biographyText;
        [SerializeField]
        Text levelText;
        [SerializeField]
        UICommonButton selectButton;

        /// <summary>
        /// Must be assigned before the first Set, because it is passed to the avatar controller
        /// created there.
        /// </summary>
        public TextureCache TexCache { get; set; }

        public GiftUserModel UserModel { get { return itemPresentUser; } }
        GiftUserModel itemPresentUser;
        AvatarThumbnailController avatarThumbnailController;

        public void Set(GiftUserModel itemPresentUser)
        {
            this.itemPresentUser = itemPresentUser;


            nameText.text = itemPresentUser.Profile.name;
            biographyText.text = itemPresentUser.Profile.biography;
            levelText.text = "Lv." + itemPresentUser.Profile.level;

            // The avatar controller is created once and reused, so calling Set again on the same
            // row only reloads the image into it.
            if (avatarThumbnailController == null)
            {
                avatarThumbnailController = AvatarThumbnailController.Create(avatarImageNode.transform, TexCache);
            }
            avatarThumbnailController.Load(itemPresentUser.userProfile, itemPresentUser.Thumbnail);
        }

        public void SetSelectAction(Action<GiftUserModel> onSelected)
        {
            selectButton.SetAction(
                // タップされたとき
                btn => onSelected(UserModel),

                // タップ可能なのか
                () => true
                );
        }
    }
}
