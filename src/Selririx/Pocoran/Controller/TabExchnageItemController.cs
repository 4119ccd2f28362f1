/*
 * Lists the catalog of an item exchange series and shows each catalog cell. The static SetUp must
 * run first. It fills itemArgs with every catalog under DefaultKey, and under SortedKey only those
 * whose required item is owned. It also collects the gacha series of any required item currently
 * placed in a gacha. CreateSortedCatalogs later rebuilds just the SortedKey list from the stored
 * catalogs. Each cell's OnInit reads its catalog back from the info dictionary and sets the type
 * icon, special, evolution and rarity marks.
 */
using System;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
	public class TabExchnageItemController : TabBaseItemController
	{
		public const string DefaultKey = "Default";

		public const string SortedKey = "Sorted";

		public const string CatalogColumn = "Catalog";

		public ItemExchangeSeriesCatalog catalog;

		public Image imgOwned;

		public ImageSelector imgType;

		public GameObject objSpecial;

		public GameObject objEvolution;

		public GameObject[] objRarity;

		/// <summary>
		/// Maps a list key to the cell info for that list. It holds only DefaultKey and SortedKey
		/// after SetUp.
		/// </summary>
		public static Dictionary<string, List<Dictionary<string, object>>> itemArgs = new Dictionary<string, List<Dictionary<string, object>>>();

		/// <summary>
		/// Holds distinct gacha series, one per vendor id, in first-seen catalog order.
		/// </summary>
		public static List<GachaSeries> gachaSeries = new List<GachaSeries>();

		/// <summary>
		/// Maps each catalog whose required item is in an active gacha placement to that gacha
		/// series.
		/// </summary>
		public static Dictionary<ItemExchangeSeriesCatalog, GachaSeries> gachaSeriesMap = new Dictionary<ItemExchangeSeriesCatalog, GachaSeries>();

		/// <summary>
		/// Stays null until SetUp runs, and SetUp replaces a null GetCatalog result with an empty
		/// list.
		/// </summary>
		public static List<ItemExchangeSeriesCatalog> catalogs;

		public static void SetUp(ItemExchangeSeries series, DateTime now)
		{
			itemArgs.Clear();
			itemArgs[DefaultKey] = new List<Dictionary<string, object>>();
			itemArgs[SortedKey] = new List<Dictionary<string, object>>();
			gachaSeries.Clear();
			gachaSeriesMap.Clear();
			catalogs = series.GetCatalog();
			if (catalogs == null)
			{
				catalogs = new List<ItemExchangeSeriesCatalog>();
			}
			int count = catalogs.Count;
			List<long> list = new List<long>();
			for (int i = 0; i < count; i++)
			{
				ItemExchangeSeriesCatalog itemExchangeSeriesCatalog = catalogs[i];
				// One dictionary instance goes into both the Default and Sorted lists.
				Dictionary<string, object> dictionary = CreateExchangeItemDictionary(itemExchangeSeriesCatalog);
				itemArgs[DefaultKey].Add(dictionary);
				if (ApplicationMonoBehaviour<OwnedItemManager>.Instance.HasIdentifiedItem(itemExchangeSeriesCatalog.GetReuqiredItemId()))
				{
					itemArgs[SortedKey].Add(dictionary);
				}
				Debug.Log("itemID:" + itemExchangeSeriesCatalog.GetRequirementItemMaster().GetItemId());
				PlacementModel placement = itemExchangeSeriesCatalog.GetRequirementItemMaster().GetPlacement();
				// Only placements that exist, are gacha type and are in period at now are
				// recorded.
				if (placement != null && placement.IsTypeGacha && placement.IsPeriod(now))
				{
					GachaSeries gachaSeries2 = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetGachaSeries(placement.VendorId);
					gachaSeriesMap[itemExchangeSeriesCatalog] = gachaSeries2;
					// The list of vendor ids keeps gachaSeries free of repeats when several
					// catalogs share a vendor.
					if (!list.Contains(placement.VendorId))
					{
						list.Add(placement.VendorId);
						gachaSeries.Add(gachaSeries2);
					}
				}
			}
		}

		/// <summary>
		/// Requires a prior SetUp, because it indexes itemArgs[SortedKey] and reads catalogs. It
		/// makes new dictionaries rather than reusing the Default ones.
		/// </summary>
		public static void CreateSortedCatalogs()
		{
			itemArgs[SortedKey].Clear();
			int count = catalogs.Count;
			for (int i = 0; i < count; i++)
			{
				ItemExchangeSeriesCatalog itemExchangeSeriesCatalog = catalogs[i];
				if (ApplicationMonoBehaviour<OwnedItemManager>.Instance.HasIdentifiedItem(itemExchangeSeriesCatalog.GetReuqiredItemId()))
				{
					Dictionary<string, object> dictionary = CreateExchangeItemDictionary(itemExchangeSeriesCatalog);
					itemArgs[SortedKey].Add(dictionary);
				}
			}
		}

		/// <summary>
		/// ContainsKey guards against a call made before SetUp has created the key.
		/// </summary>
		public static bool HasSortedCatalogs()
		{
			if (itemArgs.ContainsKey(SortedKey) && itemArgs[SortedKey].Count > 0)
			{
				return true;
			}
			return false;
		}

		private static Dictionary<string, object> CreateExchangeItemDictionary(ItemExchangeSeriesCatalog catalog)
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary[CatalogColumn] = catalog;
			return dictionary;
		}

		protected override void OnInit()
		{
			catalog = info[CatalogColumn] as ItemExchangeSeriesCatalog;
			SetMaster(catalog.destItemId);
			if (master.IsAvatarItem)
			{
				ItemModelCategorized itemModel = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel<ItemModelCategorized>(catalog.destItemId);
				// For avatar items, the type image index is 2 for the face category and 0
				// otherwise. Other items use 1. Evolution is shown only for territory items.
				imgType.Set((!(itemModel.GetCategory() == "face")) ? 0 : 2, true);
				objEvolution.SetActive(false);
				objSpecial.SetActive(itemModel.HasSpecialDispType());
				for (int i = 0; i < objRarity.Length; i++)
				{
					objRarity[i].SetActive(i < itemModel.GetRarity());
				}
			}
			else
			{
				ItemModelTerritory itemModel2 = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel<ItemModelTerritory>(catalog.destItemId);
				imgType.Set(1, true);
				objEvolution.SetActive(itemModel2.IsShinkaItem());
				objSpecial.SetActive(itemModel2.HasSpecialDispType());
				for (int j = 0; j < objRarity.Length; j++)
				{
					objRarity[j].SetActive(j < itemModel2.GetRarity());
				}
			}
			// Refresh runs here so the owned badge is set as soon as the cell is created.
			Refresh();
		}

		public override void Refresh()
		{
			base.Refresh();
			// The badge shows when any archive record exists for the destination item.
			imgOwned.enabled = ApplicationMonoBehaviour<OwnedItemManager>.Instance.GetItemArchive(catalog.destItemId) != null;
		}
	}
}
