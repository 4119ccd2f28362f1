/*
 * Builds the consumable bag listing and shows each cell. SetUp, a static method, reads the owned
 * flowers, seeds, food, gardening, athletic and flower-bed items. It turns each stocked item into
 * a Data record, sorts them newest first, and files one shared dictionary per record under every
 * tab key the record names in itemArgs. Each cell's OnInit then reads those dictionary values back
 * through the column accessors. It sets the new badge against the static latestShowTime that SetUp
 * captured, and it lights the rarity marks.
 */
using System;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
	public class TabConsumeBagItemController : TabBaseItemController
	{
		/// <summary>
		/// Holds one listing entry. keys names the itemArgs tabs the entry appears under. keys is
		/// not copied into the dictionary.
		/// </summary>
		private class Data
		{
			public string[] keys;
			public long itemId;
			public bool isFlowerBed;
			public DateTime obtainedAt;
			public string title;

			public Data(long itemId, string title, bool isFlowerBed, DateTime obtainedAt, params string[] keys)
			{
				this.itemId = itemId;
				this.title = title;
				this.isFlowerBed = isFlowerBed;
				this.obtainedAt = obtainedAt;
				this.keys = keys;
			}

			/// <summary>
			/// Builds the per-cell info. AddDictionary adds this one instance to every key's list,
			/// so all tabs share it.
			/// </summary>
			public Dictionary<string, object> CreateDictionary()
			{
				Dictionary<string, object> dictionary = new Dictionary<string, object>();
				dictionary["itemId"] = itemId;
				dictionary["isFlowerBed"] = isFlowerBed;
				dictionary["ObtainedAt"] = obtainedAt;
				dictionary["PopupTitle"] = title;
				return dictionary;
			}
		}

		public Image imgNew;

		public long itemId;

		public bool isFlowerBed;

		public GameObject[] rarity;

		public DateTime obtainedAt;

		public string titleText;

		/// <summary>
		/// This is the browse time captured by SetUp. An item obtained after it shows the new
		/// badge.
		/// </summary>
		public static DateTime latestShowTime;

		/// <summary>
		/// Maps a tab key to its cell info dictionaries. SetUp rebuilds it.
		/// </summary>
		public static Dictionary<string, List<Dictionary<string, object>>> itemArgs = new Dictionary<string, List<Dictionary<string, object>>>();

		protected override void OnInit()
		{
			itemId = info.GetLong(ItemIdColumn);
			isFlowerBed = info.GetBool(FlowerBedStatusColumn);
			obtainedAt = info.GetDateTime(ObtainedAtColumn);
			titleText = info.GetString(PopupTitleColumn, string.Empty);
			SetMaster(itemId);
			// The badge relies on SetUp having set latestShowTime beforehand.
			imgNew.enabled = obtainedAt > latestShowTime;
			ItemModelAvailable itemModel = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel<ItemModelAvailable>(itemId);
			int rarity = itemModel.GetRarity();
			// The first rarity marks, as many as the rarity value, are active. For example, rarity
			// 3 with five marks activates indexes 0 to 2 and hides 3 and 4.
			for (int i = 0; i < this.rarity.Length; i++)
			{
				this.rarity[i].gameObject.SetActive(i < rarity);
			}
		}

		public override void Refresh()
		{
			base.Refresh();
		}

		public static void SetUp()
		{
			itemArgs.Clear();
			List<OwnedGardenItem> gardenItems = ApplicationMonoBehaviour<Rdb>.Instance.GetDataSync<OwnedGardenItem>();
			List<OwnedGardenItem> flowerBedItems = gardenItems.FindAll((OwnedGardenItem a) => a.IsFlowerBedItem());
			List<OwnedFlowerItem> flowerItems = ApplicationMonoBehaviour<Rdb>.Instance.GetDataSync<OwnedFlowerItem>();
			List<OwnedFlowerSeed> flowerSeeds = ApplicationMonoBehaviour<Rdb>.Instance.GetDataSync<OwnedFlowerSeed>();
			List<OwnedFoodItem> foodItems = ApplicationMonoBehaviour<Rdb>.Instance.GetDataSync<OwnedFoodItem>();
			List<OwnedGardeningItem> gardeningItems = ApplicationMonoBehaviour<Rdb>.Instance.GetDataSync<OwnedGardeningItem>();
			List<OwnedAthleticItem> athleticItems = ApplicationMonoBehaviour<Rdb>.Instance.GetDataSync<OwnedAthleticItem>();
			// latestShowTime is read before Check is called for the same key.
			latestShowTime = ApplicationMonoBehaviour<BrowsStatusManager>.Instance.Get(BrowsStatusManager.Key.CommodityItem);
			ApplicationMonoBehaviour<BrowsStatusManager>.Instance.Check(BrowsStatusManager.Key.CommodityItem);
			// Maps a flower id to the newest obtained time across owned flowers and their seeds,
			// so each flower yields one entry.
			Dictionary<long, DateTime> dictionary = new Dictionary<long, DateTime>();
			int i;
			// This walks backwards, so when a flower itemId repeats, the lowest-index row's time
			// remains.
			for (i = flowerItems.Count - 1; i >= 0; i--)
			{
				if (flowerItems[i].quantity > 0)
				{
					dictionary[flowerItems[i].itemId] = flowerItems[i].ObtainedAt;
				}
			}
			int j;
			for (j = flowerSeeds.Count - 1; j >= 0; j--)
			{
				if (flowerSeeds[j].quantity <= 0)
				{
					continue;
				}
				long flowerId = flowerSeeds[j].GetFlowerId();
				// A seed only replaces the time when its flower is absent or the seed is newer.
				// For example, flower 5 at 10:00 and its seed at 11:00 leave 11:00.
				if (!dictionary.ContainsKey(flowerId) || dictionary[flowerId] < flowerSeeds[j].GetObtainedAt())
				{
					dictionary[flowerId] = flowerSeeds[j].GetObtainedAt();
				}
			}
			List<Data> dataList = new List<Data>();
			foreach (KeyValuePair<long, DateTime> item in dictionary)
			{
				dataList.Add(new Data(item.Key, "お花", false, item.Value, FlowerBedNewKey, FlowerBedFlowerKey, AllKey));
			}
			for (i = foodItems.Count - 1; i >= 0; i--)
			{
				if (foodItems[i].quantity > 0)
				{
					dataList.Add(new Data(foodItems[i].itemId, "食べ物", false, foodItems[i].GetObtainedAt(), FoodKey, AllKey));
				}
			}
			for (i = gardeningItems.Count - 1; i >= 0; i--)
			{
				if (gardeningItems[i].quantity > 0)
				{
					dataList.Add(new Data(gardeningItems[i].itemId, "整備アイテム", false, gardeningItems[i].GetObtainedAt(), UpgrandingKey, AllKey));
				}
			}
			for (i = athleticItems.Count - 1; i >= 0; i--)
			{
				if (athleticItems[i].quantity > 0)
				{
					dataList.Add(new Data(athleticItems[i].itemId, "アスレチックアイテム", false, athleticItems[i].GetObtainedAt(), AthleticsKey, AllKey));
				}
			}
			// The sort puts the newest first. Flower beds are added after it, so they always come
			// last, in reverse list order.
			dataList.Sort((Data x, Data y) => y.obtainedAt.CompareTo(x.obtainedAt));
			int count = flowerBedItems.Count;
			List<long> addedFlowerBedIds = new List<long>();
			for (i = count - 1; i >= 0; i--)
			{
				// Only the first flower-bed row found per itemId is kept, scanning from the end.
				// Later duplicates are dropped.
				if (!addedFlowerBedIds.Contains(flowerBedItems[i].itemId))
				{
					addedFlowerBedIds.Add(flowerBedItems[i].itemId);
					dataList.Add(new Data(flowerBedItems[i].itemId, "花壇", true, flowerBedItems[i].GetObtainedAt(), flowerBedItems[i].GetCategoryTabKey(), FlowerBedFlowerBedKey, AllKey));
				}
			}
			int dataCount = dataList.Count;
			for (int k = 0; k < dataCount; k++)
			{
				// Items are added in dataList order, so each tab list keeps the newest-first
				// order, with flower beds at the end.
				AddDictionary(dataList[k]);
			}
		}

		private static void AddDictionary(Data data)
		{
			Dictionary<string, object> dictionary = data.CreateDictionary();
			string[] keys = data.keys;
			foreach (string text in keys)
			{
				// A tab's list is created the first time one of its keys appears. Keys with no
				// items never appear in itemArgs.
				if (!itemArgs.ContainsKey(text))
				{
					itemArgs[text] = new List<Dictionary<string, object>>();
				}
				itemArgs[text].Add(dictionary);
			}
		}
	}
}
