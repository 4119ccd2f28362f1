/*
 * Shows one fashion item cell in the gacha recycle tab. At init it takes a map of owned fashion
 * items from the cell info. On each refresh it greys out the cell when its item's rarity differs
 * from the rarity of the first equipped item. The nested table info hides items that are in either
 * equipped list.
 */
using System;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Controllers.Item;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Controller
{
	public class GachaRecycleTabFashionItemController : TabFashionItemController
	{
		private Dictionary<long, OwnedFashionItem> ownedFashionItemDict;

		protected override void OnInit()
		{
			base.OnInit();
			// The as-cast yields null when the info column holds some other type. Refresh indexes
			// this field, so OnInit must run first.
			ownedFashionItemDict = info[OWNED_FASHION_ITEM_COLUMN] as Dictionary<long,OwnedFashionItem>;
		}

		public override void Refresh()
		{
			base.Refresh();
			UpdateItemState();
			if (equipedIdList.Count > 0) {
				// Only the first entry of equipedIdList sets the reference rarity. For example, if
				// it has rarity 3 and this cell's item has rarity 4, DisableItem runs.
				OwnedFashionItem ownedFashionItem = ownedFashionItemDict[equipedIdList[0]];
				if (ownedFashionItem == null) {
					return;
				}
				int rarity = ownedFashionItem.GetMaster().rarity;
				ItemModelCategorized itemModel = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel<ItemModelCategorized>(itemId);
				if (rarity != itemModel.rarity) {
					DisableItem();
				}
			}
		}

		public class FashionRecycleItemTableInfo : FashionItemTableInfo
		{
			protected override bool CanDisplay(OwnedFashionItem item)
			{
				// BinarySearch returns a non-negative index only when the id is found, and it only
				// works correctly if equiped and otherEquiped are sorted ascending.
				if (0 <= equiped.BinarySearch(item.id))
				{
					return false;
				}
				if (0 <= otherEquiped.BinarySearch(item.id))
				{
					return false;
				}
				return base.CanDisplay(item);
			}
		}
	}
}
