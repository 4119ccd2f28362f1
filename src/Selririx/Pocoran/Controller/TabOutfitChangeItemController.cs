/*
 * Base cell for outfit items that can show an equipped badge. The CreateDictionary overloads add
 * the shared equipped id list to the identified-item dictionary, and CreateDictionaries builds one
 * entry per outfit item. OnInit takes the list back, and Refresh marks the cell equipped when the
 * list contains its owned id.
 */
using System.Collections.Generic;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
	public abstract class TabOutfitChangeItemController : TabIdentifiedItemController
	{
		public Image imgEquiped;

		private List<long> equiped;

		public bool Equiped { get; private set; }

		protected List<long> equipedIdList
		{
			get
			{
				return equiped;
			}
		}

		/// <summary>
		/// Every dictionary built from one call chain holds the same list reference, so later
		/// changes to it show on refresh.
		/// </summary>
		public static Dictionary<string, object> CreateDictionary(long id, long itemId, List<long> equiped)
		{
			Dictionary<string, object> dictionary = CreateDictionary(id, itemId);
			dictionary[EquipedCatalogColumn] = equiped;
			return dictionary;
		}

		public static Dictionary<string, object> CreateDictionary(OwnedIdentifiedItem ownedIdentifiedItem, List<long> equiped)
		{
			return CreateDictionary(ownedIdentifiedItem.id, ownedIdentifiedItem.itemId, equiped);
		}

		/// <summary>
		/// Uses the outfit entry's owned identified id as the cell id.
		/// </summary>
		protected static Dictionary<string, object> CreateDictionary(UserOutfitData outfitData, List<long> equiped)
		{
			return CreateDictionary(outfitData.ownedIdentifiedItemId, outfitData.itemId, equiped);
		}

		/// <summary>
		/// Gives one dictionary per outfit item, in outfit.items order. All of them share the same
		/// equipped list.
		/// </summary>
		public static List<Dictionary<string, object>> CreateDictionaries(UserOutfit outfit, List<long> equiped)
		{
			List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
			foreach (UserOutfitData item in outfit.items)
			{
				list.Add(CreateDictionary(item, equiped));
			}
			return list;
		}

		protected override void OnInit()
		{
			base.OnInit();
			// A missing or non-list value leaves equiped null, and Refresh then treats the cell as
			// unequipped.
			equiped = info[EquipedCatalogColumn] as List<long>;
		}

		public override void Refresh()
		{
			base.Refresh();
			// Compares against the owned identified id, not the item id.
			Equiped = equiped != null && equiped.Contains(ownedIdentifiedItemId);
			imgEquiped.enabled = Equiped;
		}
	}
}
