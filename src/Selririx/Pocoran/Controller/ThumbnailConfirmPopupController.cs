/*
 * Fills and opens a confirmation popup that shows a user's circular avatar, with the friend mark
 * set from isFriend, above main, sub and optional under texts. The avatar controller is created
 * once and reused on later calls. The cover-click cancel is set only when a cancel action is
 * given, then both actions are registered and the popup opens.
 */
using System;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
	public class ThumbnailConfirmPopupController : BasePopup
	{
		private AvatarCircleThumbnailController avatarCircleThumbnailController;

		[SerializeField]
		private GameObject avatarThumbImageNode;

		public Button button;

		public Text mainText;

		public Text subText;

		public Text underText;

		public void SetInfo(UserProfile profile, UserAvatarTexture uaTexture, bool isFriend, string mainText, string subText, Action positiveAction, Action cancelAction = null, string underText = null)
		{
			if (avatarCircleThumbnailController == null)
			{
				avatarCircleThumbnailController = AvatarCircleThumbnailController.Create(avatarThumbImageNode.transform, null);
			}
			// Only uaTexture is passed as a thumbnail, with no masked thumbnail. The friend mark
			// is then set directly from isFriend.
			avatarCircleThumbnailController.Load(profile, 0u, uaTexture, null, null);
			avatarCircleThumbnailController.SetFriendMarkVisibility(isFriend);
			this.mainText.text = mainText;
			this.subText.text = subText;
			if (underText != null)
			{
				this.underText.text = underText;
			}
			if (cancelAction != null)
			{
				SetCoverClickedAction(cancelAction);
			}
			SetAction(cancelAction, positiveAction);
			Open();
		}
	}
}
