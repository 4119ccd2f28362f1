/*
 * Fills the donation visit confirmation popup with the user's name, the item sprite and a circular
 * avatar thumbnail, then binds the two actions and opens it. The thumbnail controller is created
 * under avatarThumbnailNode on the first SetInfo and reused afterwards.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Controller
{
	public class ConfirmVisitFromDonationPopupController : BasePopup {
		private AvatarCircleThumbnailController avatarCircleThumbnailController;
		
		public Image itemImage;
		public GameObject avatarThumbnailNode;
		public Text nameText;
		public Button button;
		
		public void SetInfo(UserProfile profile,
			Sprite itemSprite,
			bool isFriend,
			Texture avatarTexture,
			Action positiveAction,
			Action cancelAction)
		{
			nameText.text =  profile.name;
			itemImage.sprite = itemSprite;
			
			// Reusing the controller keeps repeated SetInfo calls from stacking extra thumbnails
			// under the node.
			if (avatarCircleThumbnailController == null)
			{
				avatarCircleThumbnailController = AvatarCircleThumbnailController.Create(avatarThumbnailNode.transform);
			}

			
			avatarCircleThumbnailController.Load(profile, 3U);
			avatarCircleThumbnailController.SetAvatarThumbnailImage(avatarTexture);
			
			SetAction(positiveAction, cancelAction);
			Open();
		}
	}
}
