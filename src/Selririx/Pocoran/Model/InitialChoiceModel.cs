/*
 * Pairs an item id with a display order; Master asks ServerMasterManager for the item on every
 * access, without caching it.
 */
using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;
using System;
using UnityEngine;

namespace Selririx.Pocoran.Model
{
	[System.Serializable]
	public class InitialChoiceModel
	{
		public long itemId;
		public int displayOrder;

		public long ItemId { get { return itemId; } }
		public int Order { get { return displayOrder; } }
		public ItemModelCategorized Master { get { return ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel<ItemModelCategorized>( ItemId ); } }
	}
}
