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

		public static DateTime latestShowTime;

		public static Dictionary<string, List<Dictionary<string, object>>> itemArgs = new Dictionary<string, List<Dictionary<string, object>>>();

		protected override void OnInit()
		{
			itemId = info.GetLong(ItemIdColumn);
			isFlowerBed = info.GetBool(FlowerBedStatusColumn);
			obtainedAt = info.GetDateTime(ObtainedAtColumn);
			titleText = info.GetString(PopupTitleColumn, string.Empty);
			SetMaster(itemId);
			imgNew.enabled = obtainedAt > latestShowTime;
			ItemModelAvailable itemModel = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel<ItemModelAvailable>(itemId);
			int rarity = itemModel.GetRarity();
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
			List<OwnedGardenItem> list = ApplicationMonoBehaviour<Rdb>.Instance.GetDataSync<OwnedGardenItem>();
			List<OwnedGardenItem> list2 = list.FindAll((OwnedGardenItem a) => a.IsFlowerBedItem());
			List<OwnedFlowerItem> dataSync = ApplicationMonoBehaviour<Rdb>.Instance.GetDataSync<OwnedFlowerItem>();
			List<OwnedFlowerSeed> dataSync2 = ApplicationMonoBehaviour<Rdb>.Instance.GetDataSync<OwnedFlowerSeed>();
			List<OwnedFoodItem> dataSync3 = ApplicationMonoBehaviour<Rdb>.Instance.GetDataSync<OwnedFoodItem>();
			List<OwnedGardeningItem> dataSync4 = ApplicationMonoBehaviour<Rdb>.Instance.GetDataSync<OwnedGardeningItem>();
			List<OwnedAthleticItem> dataSync5 = ApplicationMonoBehaviour<Rdb>.Instance.GetDataSync<OwnedAthleticItem>();
			latestShowTime = ApplicationMonoBehaviour<BrowsStatusManager>.Instance.Get(BrowsStatusManager.Key.CommodityItem);
			ApplicationMonoBehaviour<BrowsStatusManager>.Instance.Check(BrowsStatusManager.Key.CommodityItem);
			Dictionary<long, DateTime> dictionary = new Dictionary<long, DateTime>();
			int i;
			for (i = dataSync.Count - 1; i >= 0; i--)
			{
				if (dataSync[i].quantity > 0)
				{
					dictionary[dataSync[i].itemId] = dataSync[i].ObtainedAt;
				}
			}
			int j;
			for (j = dataSync2.Count - 1; j >= 0; j--)
			{
				if (dataSync2[j].quantity <= 0)
				{
					continue;
				}
				long flowerId = dataSync2[j].GetFlowerId();
				if (!dictionary.ContainsKey(flowerId) || dictionary[flowerId] < dataSync2[j].GetObtainedAt())
				{
					dictionary[flowerId] = dataSync2[j].GetObtainedAt();
				}
			}
			List<Data> list3 = new List<Data>();
			foreach (KeyValuePair<long, DateTime> item in dictionary)
			{
				list3.Add(new Data(item.Key, "お花", false, item.Value, FlowerBedNewKey, FlowerBedFlowerKey, AllKey));
			}
			for (i = dataSync3.Count - 1; i >= 0; i--)
			{
				if (dataSync3[i].quantity > 0)
				{
					list3.Add(new Data(dataSync3[i].itemId, "食べ物", false, dataSync3[i].GetObtainedAt(), FoodKey, AllKey));
				}
			}
			for (i = dataSync4.Count - 1; i >= 0; i--)
			{
				if (dataSync4[i].quantity > 0)
				{
					list3.Add(new Data(dataSync4[i].itemId, "整備アイテム", false, dataSync4[i].GetObtainedAt(), UpgrandingKey, AllKey));
				}
			}
			for (i = dataSync5.Count - 1; i >= 0; i--)
			{
				if (dataSync5[i].quantity > 0)
				{
					list3.Add(new Data(dataSync5[i].itemId, "アスレチックアイテム", false, dataSync5[i].GetObtainedAt(), AthleticsKey, AllKey));
				}
			}
			List<Data> list4 = list3;
			list4.Sort((Data x, Data y) => y.obtainedAt.CompareTo(x.obtainedAt));
			int count = list2.Count;
			List<long> list5 = new List<long>();
			for (i = count - 1; i >= 0; i--)
			{
				if (!list5.Contains(list2[i].itemId))
				{
					list5.Add(list2[i].itemId);
					list3.Add(new Data(list2[i].itemId, "花壇", true, list2[i].GetObtainedAt(), list2[i].GetCategoryTabKey(), FlowerBedFlowerBedKey, AllKey));
				}
			}
			int count2 = list3.Count;
			for (int k = 0; k < count2; k++)
			{
				AddDictionary(list3[k]);
			}
		}

		private static void AddDictionary(Data data)
		{
			Dictionary<string, object> dictionary = data.CreateDictionary();
			string[] keys = data.keys;
			foreach (string text in keys)
			{
				if (!itemArgs.ContainsKey(text))
				{
					itemArgs[text] = new List<Dictionary<string, object>>();
				}
				itemArgs[text].Add(dictionary);
			}
		}
	}
}
