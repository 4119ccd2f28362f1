/*
 * Base cell for items identified by an owned id plus an item id. CreateDictionary packs both into
 * the IdColumn and ItemIdColumn entries. OnInit reads them back and loads the item master from the
 * item id.
 */
using System.Collections.Generic;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Controller
{
	public abstract class TabIdentifiedItemController : TabBaseItemController
	{
		public long ownedIdentifiedItemId;

		public long itemId;

		/// <summary>
		/// Subclasses add their own columns to this base dictionary.
		/// </summary>
		public static Dictionary<string, object> CreateDictionary(long id, long itemId)
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary[IdColumn] = id;
			dictionary[ItemIdColumn] = itemId;
			return dictionary;
		}

		public static Dictionary<string, object> CreateDictionary(OwnedIdentifiedItem ownedIdentifiedItem)
		{
			return CreateDictionary(ownedIdentifiedItem.id, ownedIdentifiedItem.itemId);
		}

		protected override void OnInit()
		{
			// Stored values are longs, but GetInt is used for reading.
			ownedIdentifiedItemId = info.GetInt(IdColumn);
			itemId = info.GetInt(ItemIdColumn);
			SetMaster(itemId);
		}
	}
}
