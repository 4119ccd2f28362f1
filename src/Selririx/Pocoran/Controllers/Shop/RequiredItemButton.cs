/*
 * Button component holding a required item's image, its required quantity and the owned quantity.
 */
using UnityEngine;
using Selririx.Pocoran.Controllers.Common;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controllers.Shop
{
	public class RequiredItemButton : UIItemButton
	{
		public UIImageItem imgRequiredItem;
		public Text txtRequiredQuantity;
		public Text txtOwnedQuantity;
	}
}
