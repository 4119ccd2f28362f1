/*
 * Fills in the name, description and item image from one item model, then opens the popup. The
 * same callback runs whether the popup is closed normally or by tapping the cover.
 */
using System;
using UnityEngine.UI;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Controllers
{
	/// <summary>
	/// 置かれているアイテムの名前と説明を出すポップアップ
	/// </summary>
	public class ItemDetailPopup : BasePopup
	{
		public Text txtName;
		public Text txtDescription;
		public UIImageItem imgItem;

		public void SetInfo(ItemModel master, Action onClosedAction)
		{
			// A null model still opens the popup, but the text and image keep whatever they showed
			// before.
			if (master != null)
			{
				if (txtName != null) txtName.text = master.GetItemName();
				if (txtDescription != null) txtDescription.text = master.description;
				if (imgItem != null) imgItem.LoadDispFromItemMaster(master);
			}
			SetAction(onClosedAction);
			SetCoverClickedAction(onClosedAction);
			Open();
		}
	}
}
