/*
 * Fills and opens a confirmation popup that has a cover. Texts and the cover-click cancel are set
 * the same way as in the plain image popup. A supplied sprite replaces the image without resizing
 * it, and when gray is true the image switches to the grayScale material.
 */
using System;
using Selririx.Pocoran.Controllers.Common;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
	public class ImageConfirmPopupControllerWithCover : BasePopupWithCover
	{
		public Image image;

		public Button button;

		public Text mainText;

		public Text subText;

		public Text underText;

		[SerializeField]
		private Material grayScale;

		public void SetInfo(string mainText, string subText, Action positiveAction, Action cancelAction = null, Sprite image = null, bool gray = false, string underText = null)
		{
			if (image != null)
			{
				this.image.sprite = image;
				// The gray flag only takes effect when a sprite is passed. Nothing here switches
				// the material back for later calls.
				if (gray)
				{
					this.image.material = grayScale;
				}
			}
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
