/*
 * Default items per layer for one avatar; the object can be copied deeply and queried for the
 * first layer that still needs an item.
 */
using System;
using System.Collections.Generic;

namespace Selririx.Pocoran.Models
{
	/// <summary>
	/// アバターのレイヤーごとの既定アイテム(何も着ていないレイヤーに付ける)
	/// </summary>
	[Serializable]
	public class UserDefaultOutfit
	{
		public int index;
		public List<LayerRequiredItem> requiredItems = new List<LayerRequiredItem>();

		public int Index
		{
			get { return index; }
		}

		public UserDefaultOutfit CreateCopy()
		{
			var copy = new UserDefaultOutfit();
			copy.index = index;
			// New LayerRequiredItem objects keep edits to the copy away from this object's list.
			copy.requiredItems = new List<LayerRequiredItem>();
			foreach (var item in requiredItems)
			{
				var required = new LayerRequiredItem();
				required.layer = item.layer;
				required.itemId = item.itemId;
				copy.requiredItems.Add(required);
			}
			return copy;
		}

		/// <summary>
		/// 着ていない・無効でないレイヤーの既定アイテムID(なければ-1)
		/// </summary>
		public long GetRequiredItemId(List<long> equipedLayers, List<long> disableLayers)
		{
			// Scans in list order and returns the first layer that is neither worn nor disabled.
			// For example, with layers 1 and 2 and worn [1], layer 2's item is returned; with no
			// free layer, the result is -1.
			foreach (var item in requiredItems)
			{
				if (!equipedLayers.Contains(item.layer) && !disableLayers.Contains(item.layer))
				{
					return item.itemId;
				}
			}
			return -1;
		}
	}
}
