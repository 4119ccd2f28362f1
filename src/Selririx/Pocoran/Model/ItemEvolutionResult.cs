/*
 * A serializable item evolution result: the resulting owned item, the item id it came from, and
 * its estimatedAt time.
 */
using System;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Model
{
	/// <summary>
	/// Item evolution result.
	/// </summary>
	[Serializable]
	public class ItemEvolutionResult {
		
		public OwnedIdentifiedItem ownedIdentifiedItem;
		
		public long itemIdFrom;
		
		public DateTime estimatedAt;
	}
}
