/*
 * Shows one interior item cell in the gacha recycle tab. After the base refresh, it disables the
 * cell when its item's rarity differs from the rarity of the owned interior item whose id is first
 * in arranged. That owned item comes from a map taken from the cell info at init. The nested table
 * info hides items already in arranged.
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
	public class GachaRecycleTabInteriorItemController : InteriorItemTableCellController
	{
		private Dictionary<long, OwnedInteriorItem> ownedInteriorItemDict;

		protected override void OnInit()
		{
			base.OnInit();
			// Refresh indexes this map, so OnInit must have run first. A value of another type
			// leaves it null.
			ownedInteriorItemDict = info[OWNED_INTERIOR_ITEM_COLUMN] as Dictionary<long,OwnedInteriorItem>;
		}

		public override void Refresh()
		{
			base.Refresh();
			UpdateItemState();
			if (arranged.Count > 0) {
				// The first arranged id picks the reference item. A stored null value ends the
				// refresh with the cell left enabled.
				OwnedInteriorItem ownedInteriorItem = ownedInteriorItemDict[arranged[0]];
				if (ownedInteriorItem == null) {
					return;
				}
				int rarity = ownedInteriorItem.GetMaster().rarity;
				ItemModelCategorized itemModel = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel<ItemModelCategorized>(itemId);
				if (rarity != itemModel.rarity) {
					DisableItem();
				}
			}
		}

		public class InteriorRecycleItemTableInfo : InteriorItemTableInfo
		{
			protected override bool CanDisplay(OwnedInteriorItem item)
			{
				// BinarySearch needs arranged to be sorted ascending. A non-negative result means
				// the item is arranged, so it is not listed.
				if (0 <= arranged.BinarySearch(item.id))
				{
					return false;
				}
				return base.CanDisplay(item);
			}
		}
	}
}
