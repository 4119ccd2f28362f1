/*
 * Shows a quest reward's name, count and image. Diamonds use a fixed label and sprite, and other
 * rewards are looked up in the item master.
 */
using UnityEngine;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Models;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controllers.Quest
{
	public class RewardItemView : UIImageItem
	{
		public Text txtName;
		public Text txtValue;
		public QuestReward info;
		public Sprite spriteDiamond;

		public void SetInfo (QuestReward info)
		{
			this.info = info;

			if (info.IsDiamond ()) {
				txtName.text = "ダイヤ";
				// The count gets a counter suffix appended.
				txtValue.text = info.GetDiamondValue () + "個";
				SetSpriteImage (spriteDiamond);
			} else {
				var item = info.GetItemMaster<Selririx.Pocoran.Model.ItemModel>();
				txtName.text = item.name;
				LoadFromItemMaster (item);
				txtValue.text = info.GetItemValue () + "個";
			}
		}
	}
}
