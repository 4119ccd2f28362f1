/*
 * Renders one present in the present list: its name, expiry text, description, amount and an icon
 * chosen by the present's kind. SetInfo writes every text field and resets all icons on each call,
 * so a cell can be rebound to another present. Height gives the LayoutElement's minimum height,
 * which the scroll controller uses as the cell size.
 */
using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controllers
{
	public class PresentPopupCellController : UICommonButton
	{
		[HideInInspector]
		public UserPresent info;//このセルが持っている情報.

		public Image imgCandy;//お菓子の画像.
		public Image imgDiamond;//ダイヤの画像.

		public UIImageItem imgItem;//アイテムの画像.

		public Text txtName;//名前.
		public Text txtCount;//数.
		public Text txtPeriod;//期限.
		public Text txtOutline;//概要.

		private LayoutElement element;//高さを見るため.

		private LayoutElement Element
		{
			get
			{
				// The component is looked up on first access and cached after that.
				if (element == null)
				{
					element = GetComponent<LayoutElement>();
				}
				return element;  //すでに用意されているコンポーネントを返している.
			}
		}

		public float Height
		{
			get
			{
				return Element.minHeight;//これ使って縦の長さを入れる.
			}
		}

		/// <summary>
		/// プレゼントの詳細を取り出してセルに記入.
		/// </summary>
		public void SetInfo(UserPresent info)
		{
			this.info = info;//ユーザープレゼント情報

			// All icons are hidden first, and only the one that matches the present's kind is
			// turned back on below.
			imgCandy.enabled = false; //非表示
			imgDiamond.enabled = false;
			imgItem.enabled = false;
			imgItem.spriteImage.enabled = false;

			txtName.text = info.GetName();
			if (info.Indifinite)
			{
				txtPeriod.text = "期限：なし";
			}
			else if (info.itemId == 900001)
			{
				// This single item id gets a red expiry line with its own label; other expiring
				// presents use the plain label.
				txtPeriod.text = "使用期限：〜" + info.ExpiredAt.Value.ToString("yyyy年MM月dd日 HH時mm分");
				txtPeriod.color = Color.red;
			}
			else
			{
				txtPeriod.text = "期限：〜" + info.ExpiredAt.Value.ToString("yyyy年MM月dd日 HH時mm分");
			}

			txtOutline.text = info.GetDescription();

			if (info.IsItem())
			{
				imgItem.enabled = true;
				imgItem.LoadDispFromItemMaster(info.GetItemId());

				// Tickets are counted with 枚, and every other item with 個.
				if( info.GetMasterData().GetItemKind() == Model.ItemModel.ItemKind.Ticket ){
					txtCount.text = info.GetAmount() + "枚"; //アイテムの個数.
				}
				else{
					txtCount.text = info.GetAmount() + "個"; //アイテムの個数.
				}

			}
			else
			{
				txtCount.text = info.GetAmount() + "個";

				// A present that is neither an item, a diamond nor candy shows no icon, only its
				// amount.
				if (info.IsDiamond())
				{
						imgDiamond.enabled = true; //ダイヤの画像描写.
				}
				else if (info.IsCandy())
				{
						imgCandy.enabled = true; //お菓子の表示.
				}
			}
		}
	}
}
