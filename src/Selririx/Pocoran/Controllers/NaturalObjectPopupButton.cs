/*
 * Shows one item in the natural object popup with its icon and owned quantity, and reports whether
 * that item can be spent now.
 */
using UnityEngine;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Model;
using UnityEngine.UI;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Controllers
{
	public class NaturalObjectPopupButton : UICommonButton
	{
		public UIImageItem imgItem = null; 
		public Text txtQuantity = null;

		public ItemModelAvailable master;
		public OwnedCommodity ownedItem;

		public DragObject dragObject;

		public void Init(ItemModelAvailable master, OwnedCommodity ownedItem)
		{
			this.master = master;
			this.ownedItem = ownedItem;
			Refresh();
		}

		public void Refresh()
		{
			if (master == null)
			{
				// Without an item master there is nothing to show, so the button hides itself.
				this.gameObject.SetActive(false);
				return;
			}
			// Without an owned record, the displayed quantity stays 0.
			long finalQuantity = 0;
			if (ownedItem != null)
			{
				finalQuantity = ownedItem.quantity;
			}
			imgItem.LoadFromItemMaster(master);

			txtQuantity.text = finalQuantity.ToString();
		}
			
		public bool IsRemovable
		{
			get
			{
				return ownedItem != null && ownedItem.quantity > 0;
			}
		}
			
	}
}
