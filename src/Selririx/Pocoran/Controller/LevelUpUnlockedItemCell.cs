/*
 * Stores an unlocked item and shows its image and name in the cell.
 */
using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Model;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
	public class LevelUpUnlockedItemCell : UIMonoBehaviour
	{
		public ItemModel info;

		public UIImageItem imgItem;

		public Text txtName;

		public void Init(ItemModel info)
		{
			this.info = info;

			imgItem.LoadDispFromItemMaster(info);
			txtName.text = info.GetItemName();
		}
	}
}
