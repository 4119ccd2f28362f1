/*
 * Fills one reward row for a quest present: the shared present view, a category label, a name and
 * a quantity with a Japanese counter suffix. Items use 枚 for tickets and 個 otherwise, so 3 tickets
 * show 3枚. Diamonds and candy clear the name and use 個, and any other category gets the bare
 * number with category and name left unchanged.
 */
using Selririx.Framework;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
	public class QuestPresentCellController : UIMonoBehaviour
	{
		public QuestPresentUIController present;

		public Text txtCategory;

		public Text txtName;

		public Text txtQuantity;

		public void Init(QuestModel.Present info)
		{
			this.present.Init(info);
			string text = info.quantity.ToString();
			if (info.Category == QuestModel.Present.PresentCategory.Item)
			{
				ItemModel masterData = info.GetMasterData();
				if (masterData != null)
				{
					this.txtName.text = masterData.GetItemName();
					if (masterData.GetItemKind() == ItemModel.ItemKind.Ticket)
					{
						text += "枚";
					}
					else
					{
						text += "個";
					}
				}
				else
				{
					// Without master data the row shows an error text with the item id, and the
					// quantity gets no suffix.
					Debug.Log("data invaid " + info.itemId);
					this.txtName.text = "data error " + info.itemId;
				}
				this.txtCategory.text = info.GetItemCategory();
			}
			else if (info.Category == QuestModel.Present.PresentCategory.Diamond)
			{
				this.txtCategory.text = "ダイヤ";
				this.txtName.text = string.Empty;
				text += "個";
			}
			else if (info.Category == QuestModel.Present.PresentCategory.Candy)
			{
				this.txtCategory.text = "キャンディ";
				this.txtName.text = string.Empty;
				text += "個";
			}
			this.txtQuantity.text = text;
		}
	}
}
