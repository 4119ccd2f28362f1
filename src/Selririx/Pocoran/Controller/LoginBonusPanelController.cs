/*
 * Fills one login-bonus cell from a LoginBonusItem. Exactly one icon is shown (diamond, candy or
 * an item-master image), a per-day image is loaded by ordering, and name, description and count
 * texts are set by item kind. PlayAnimation plays the "LoginBonus" clip with the received icon
 * moved four parents up, then puts the icon back and reports the item to the callback.
 */
using DG.Tweening;
using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Utils;
using HutongGames.PlayMaker;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
	public class LoginBonusPanelController : UIMonoBehaviour
	{
		/// <summary>
		/// Filled with the item's ordering, e.g. 3 gives "day_3_loginbonus_welcome_png".
		/// </summary>
		private const string DayImageBundleIdFormat = "day_{0}_loginbonus_welcome_png";

		public LoginBonusItem info;

		public Image imgDiamond;

		public Image imgCandy;

		public UIImageItem imgDay;

		public UIImageItem imgItem;

		public Image imgGetIcon;

		public Text itemName;

		public Text itemDescription;

		public Text itemCount;

		public Animation animation;

		public void Init(LoginBonusItem info, int getItemOrdering)
		{
			this.info = info;
			this.imgDiamond.enabled = false;
			this.imgCandy.enabled = false;
			this.imgItem.spriteImage.enabled = false;
			// The received stamp marks items ordered before the day being received: with
			// getItemOrdering 3, orderings 1 and 2 are stamped but 3 is not.
			this.imgGetIcon.enabled = (info.ordering < getItemOrdering);
			if (info.IsDiamond)
			{
				this.imgDiamond.enabled = true;
			}
			else if (info.IsCandy)
			{
				this.imgCandy.enabled = true;
			}
			else
			{
				this.imgItem.spriteImage.enabled = true;
				this.imgItem.LoadLoginBonusDispFromItemMaster(ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel<ItemModel>(info.itemId));
			}
			if (this.imgDay != null)
			{
				this.imgDay.LoadFromAssetBundle(string.Format(DayImageBundleIdFormat, info.ordering), false, null);
			}
			string message = string.Empty;
			string message2 = string.Empty;
			string message3 = string.Empty;
			// Item kinds take their name and description from the item master with a 枚 counter;
			// diamond and candy use fixed texts with 個; any other kind leaves all three texts
			// empty.
			if (info.IsItem)
			{
				ItemModel itemModel = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel(info.itemId);
				message = itemModel.GetItemName();
				message2 = itemModel.GetDesctiption();
				message3 = info.point + "枚";
			}
			else if (info.IsDiamond)
			{
				message = "ダイヤ";
				message2 = "ショップでアイテム購入などに使えます。";
				message3 = info.point + "個";
			}
			else if (info.IsCandy)
			{
				message = "キャンディ";
				message2 = "アイテム交換やお庭の拡張などに使えます。";
				message3 = info.point + "個";
			}
			if (this.itemName != null)
			{
				this.itemName.text = message;
			}
			if (this.itemDescription != null)
			{
				this.itemDescription.text = message2;
			}
			if (this.itemCount != null)
			{
				this.itemCount.text = message3;
			}
		}

		public void PlayAnimation(Action<LoginBonusItem> onComplete)
		{
			this.imgGetIcon.enabled = true;
			// The panel needs at least four ancestors; the icon stays under the fourth one while
			// the clip plays.
			this.imgGetIcon.transform.SetParent(base.transform.parent.parent.parent.parent);
			this.animation.Play("LoginBonus");
			base.StartCoroutine(this.InnerPlayAnimation(onComplete));
		}

		private IEnumerator InnerPlayAnimation(Action<LoginBonusItem> onComplete)
		{
			// The icon is put back with unit scale only when onComplete is non-null; otherwise it
			// stays under the ancestor.
			yield return new WaitWhile(() => this.animation.isPlaying);
			if (onComplete != null)
			{
				this.imgGetIcon.transform.SetParent(this.transform);
				this.imgGetIcon.transform.localScale = Vector2.one;
				onComplete(this.info);
			}
			yield break;
		}
	}
}
