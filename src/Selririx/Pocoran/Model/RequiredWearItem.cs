/*
 * Holds one item ID that must be worn, and checks whether that ID is among the equipped IDs it is
 * given.
 */
using System.Collections.Generic;
namespace Selririx.Pocoran.Model {
	public class RequiredWearItem {
		/// <summary>
		/// アイテムID.
		/// </summary>
		public long identifiedItemId;

		public bool IsEquiped(List<long> itemIds) {
			return itemIds.Contains(identifiedItemId);
		}

		public long GetItemId() {
			return identifiedItemId;
		}
	}

}
