/*
 * Fills a purchase confirmation popup with an item's name, price and image, then opens it. The
 * cancel callback is passed for both of the last two handler slots.
 */
using UnityEngine;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;
using UnityEngine.UI;
using System;


namespace Selririx.Pocoran.Controllers.InteriorShop
{
	public class InteriorBuyPopup : BasePopup
	{
		public Text txtItem;
		public Text txtPrice;
		public Image imgItem;

		public void SetInfo (ItemData data, Action buy, Action cancel)
		{

			this.SetAction (buy, cancel, cancel);
			txtItem.text = data.Name;
			txtPrice.text = data.Price.ToString ();
			imgItem.sprite = data.Image;
			Open ();
		}
	}
}
