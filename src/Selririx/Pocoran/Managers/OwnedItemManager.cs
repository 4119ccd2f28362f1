using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Selririx.Framework;
using Selririx.Pocoran.Brains;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;
using UnityEngine;
using UniRx;

namespace Selririx.Pocoran.Managers {
	/// <summary>
	/// A singleton MonoBehaviour: the static OnUpdateMessageItemAsObservable property reaches state
	/// through Instance, so it needs a live instance.
	/// </summary>
	public class OwnedItemManager : ApplicationMonoBehaviour<OwnedItemManager> {
		// NOTE:
		// 所持系情報について
		// リストも含めてRdbでDynamicVOクラスを生成するが、
		// DynamicVOでは値を保持できず、どこかに所持情報が欲しいので
		// こちらで所持していますという雰囲気になります。
		// RDB情報の設定と更新の整合性は取ってくれるので、
		// ここでの情報はあくまで所持しているかどうかを確かめるために使われます。
		private List<OwnedIdentifiedItem> identified = new List<OwnedIdentifiedItem>();
		/// <summary>
		/// Food, flower, flower-seed, athletic and gardening records all go into this one list;
		/// commodityMap indexes the same objects by itemId.
		/// </summary>
		private List<OwnedCommodity> commodity = new List<OwnedCommodity>();

		//!未使用かつ各ユーザが所持している特殊アイテムのリスト
		private List<OwnedIdentifiedItem> unusedIdentifiedItem = new List<OwnedIdentifiedItem>();
		/// <summary>
		/// This list is replaced wholesale by whatever Rdb.GetDataSync returns, so references taken
		/// before a reload stop tracking the cache.
		/// </summary>
		private List<OwnedMessageItem> messageItem = new List<OwnedMessageItem>();

		//!種別でItemIdをキーに登録
		//!個性化アイテムは複数まとめて保持したくないので、IDで判断する。
		private Dictionary<long, OwnedCommodity> commodityMap = new Dictionary<long, OwnedCommodity>();
		/// <summary>
		/// Keyed by the owned record's own id, which is unique per instance; GetIdentifiedItemById
		/// reads from it.
		/// </summary>
		private Dictionary<long, OwnedIdentifiedItem> identifiedMap = new Dictionary<long, OwnedIdentifiedItem>();
		/// <summary>
		/// Groups every owned instance under its itemId. A key is only created when an item is
		/// added, so HasIdentifiedItem and the count methods can treat "key present" as "at least
		/// one owned".
		/// </summary>
		private Dictionary<long, List<OwnedIdentifiedItem>> identifiedList = new Dictionary<long, List<OwnedIdentifiedItem>>();

	
		//!IDと設定有無
		private Dictionary<Int64, ItemArchive> archiveMap = new Dictionary<Int64, ItemArchive>();

		//!IDの最大値
		private int latestIndex = 0;

		/// <summary>
		/// Set true once a full rebuild finishes and set false by every Gain/Consume/Set method, so
		/// false means the caches were edited after the last rebuild.
		/// </summary>
		public bool refreshed;

		public void RefreshOnBackground() {
			this.StartCoroutine(InnerRefreshOnBackground());
		}

		/// <summary>
		/// Clears every cache before refilling, so code reading during the coroutine sees partial
		/// data until `refreshed` turns true. A single `index` counter runs across all sources, so
		/// with 250 records in total the coroutine yields after the 100th and the 200th, whichever
		/// list they come from.
		/// </summary>
		private System.Collections.IEnumerator InnerRefreshOnBackground() {
			identified.Clear();
			unusedIdentifiedItem.Clear();
			identifiedMap.Clear();
			identifiedList.Clear();
			commodity.Clear();
			commodityMap.Clear();
			archiveMap.Clear();
			messageItem.Clear();

			var index = 0;

			var fashionItem = UserDataManager.Instance.GetFashionItem();
			var fashionItemCnt = fashionItem.Count;
			// Runs from the last entry to the first, so identifiedList holds each group in reverse
			// source order. For a duplicated id, the entry nearest the start of the source list is
			// written last and wins in identifiedMap.
			for (int i = fashionItemCnt - 1; i >= 0; --i) {
				OwnedFashionItem item = fashionItem[i];
				{
					// Ids are narrowed to int, and latestIndex is never cleared, so it only grows
					// across refreshes.
					latestIndex = Mathf.Max((int)item.id, latestIndex);
					identified.Add(item);
					// Used items stay in identified and in both maps; only the unused list leaves
					// them out.
					if (!item.Used())
					{
						unusedIdentifiedItem.Add(item);
					}

					identifiedMap[item.id] = item;
					if (!identifiedList.ContainsKey(item.itemId))
					{
						identifiedList[item.itemId] = new List<OwnedIdentifiedItem>();
					}
					identifiedList[item.itemId].Add(item);

					index += 1;
					if (index % 100 == 0) {
						yield return null;
					}
				}
			}

			var interiorItem = UserDataManager.Instance.GetInteriorItem();
			var interiorItemCnt = interiorItem.Count;
			for (int i = interiorItemCnt - 1; i >= 0; --i) {
				OwnedInteriorItem item = interiorItem[i];
				{
					latestIndex = Mathf.Max((int)item.id, latestIndex);
					identified.Add(item);
					if (!item.Used())
					{
						unusedIdentifiedItem.Add(item);
					}

					identifiedMap[item.id] = item;
					if (!identifiedList.ContainsKey(item.itemId))
					{
						identifiedList[item.itemId] = new List<OwnedIdentifiedItem>();
					}
					identifiedList[item.itemId].Add(item);

					index += 1;
					if (index % 100 == 0) {
						yield return null;
					}
				}
			}
			var gardenItem = UserDataManager.Instance.GetGardenItem();
			var gardenItemCnt = gardenItem.Count;
			for (int i = gardenItemCnt - 1; i >= 0; --i) {
				OwnedGardenItem item = gardenItem[i];
				{
					latestIndex = Mathf.Max((int)item.id, latestIndex);
					identified.Add(item);
					if (!item.Used())
					{
						unusedIdentifiedItem.Add(item);
					}

					identifiedMap[item.id] = item;
					if (!identifiedList.ContainsKey(item.itemId))
					{
						identifiedList[item.itemId] = new List<OwnedIdentifiedItem>();
					}
					identifiedList[item.itemId].Add(item);

					index += 1;
					if (index % 100 == 0) {
						yield return null;
					}
				}
			}

			var foodItem = UserDataManager.Instance.GetFoodItem();
			var foodItemCnt = foodItem.Count;
			for (int i = foodItemCnt - 1; i >= 0; --i) {
				OwnedFoodItem item = foodItem[i];
				{
					commodity.Add(item);
					// Commodities are keyed by itemId, not by record id, and latestIndex is not
					// touched for them. With the reverse loop, the earliest duplicate in the
					// source list ends up in the map, while every duplicate stays in the list.
					commodityMap[item.itemId] = item;
					index += 1;
					if (index % 100 == 0) {
						yield return null;
					}
				}
			}

			var flowerItem = UserDataManager.Instance.GetFlowerItem();
			var flowerItemCnt = flowerItem.Count;
			for (int i = flowerItemCnt - 1; i >= 0; --i) {
				OwnedFlowerItem item = flowerItem[i];
				{
					commodity.Add(item);
					commodityMap[item.itemId] = item;
					index += 1;
					if (index % 100 == 0) {
						yield return null;
					}
				}
			}

			var flowerSeed = UserDataManager.Instance.GetFlowerSeed();
			var flowerSeedCnt = flowerSeed.Count;
			for (int i = flowerSeedCnt - 1; i >= 0; --i) {
				OwnedFlowerSeed item = flowerSeed[i];
				{
					commodity.Add(item);
					commodityMap[item.itemId] = item;
					index += 1;
					if (index % 100 == 0) {
						yield return null;
					}
				}
			}

		
			var athleticItem = UserDataManager.Instance.GetAthleticItem();
			var athleticItemCnt = athleticItem.Count;
			for (int i = athleticItemCnt - 1; i >= 0; --i) {
				OwnedAthleticItem item = athleticItem[i];
				{
					commodity.Add(item);
					commodityMap[item.itemId] = item;
					index += 1;
					if (index % 100 == 0) {
						yield return null;
					}
				}
			}

			var gardeningItem = UserDataManager.Instance.GetGardeningItem();
			var gardeningItemCnt = gardeningItem.Count;
			for (int i = gardeningItemCnt - 1; i >= 0; --i) {
				OwnedGardeningItem item = gardeningItem[i];
				{
					commodity.Add(item);
					commodityMap[item.itemId] = item;
					index += 1;
					if (index % 100 == 0) {
						yield return null;
					}
				}
			}

			// Archive entries are keyed by itemId; a later duplicate in the reverse loop is
			// overwritten by an earlier one.
			var itemArchive = UserDataManager.Instance.GetItemArchive();
			var itemArchiveCnt = itemArchive.Count;
			for (int i = itemArchiveCnt - 1; i >= 0; --i) {
				ItemArchive data = itemArchive[i];
				{
					archiveMap[data.itemId] = data;
					index += 1;
					if (index % 100 == 0) {
						yield return null;
					}
				}
			}

			// Message items come straight from Rdb rather than UserDataManager, and are read in
			// one call with no yield.
			messageItem = Rdb.Instance.GetDataSync<OwnedMessageItem>();

			// Set only after every section has loaded, so Refreshed() stays false while the
			// coroutine is still running.
			refreshed = true;

			//配列開放
			fashionItem = null;
			interiorItem = null;
			gardenItem = null;
			foodItem = null;
			flowerItem = null;
			flowerSeed = null;
			athleticItem = null;
			gardeningItem = null;
			itemArchive = null;
		}
		
		/*!
		 * @brief 情報再取得
		 */
		public void Refresh () {
			// The synchronous counterpart of the coroutine. Unlike it, GetIdentifiedItem(true)
			// also creates empty FlowerBed entries and reads commodities from Rdb instead of
			// UserDataManager.
			GetIdentifiedItem(true);
			GetOwnedCommodity(true);
			GetOwnedMessageItems(true);
			archiveMap.Clear();
			var archive = UserDataManager.Instance.GetItemArchive();
			var cnt = archive.Count;
			for (int i = cnt - 1; i >= 0; --i) {
				archiveMap[archive[i].itemId] = archive[i];
			}
			refreshed = true;
		}

		public bool Refreshed() {

			// While the user-data flag is off, this reports true whatever `refreshed` holds, so
			// callers only wait during a user-data update.
			if (!Support.CheckUserDataFlag())
			{
				// UserData更新中でなければ、持ち物をかき集めなくていい
				return true;
			}

			return refreshed;
		}
		 
		public bool HasIdentifiedItem (long itemId) {
			// `list` is unused; the call matters because it loads the caches when they are empty.
			var list = GetIdentifiedItem(false);
			return identifiedList.ContainsKey(itemId);
		}
		
		/*!
		 * 必要アイテムを素に作れるアイテムを持っているか
		 */
		public bool HasIdentifiedItemRelatedExchangeItem (long itemId) {
			var list = GetIdentifiedItem(false);
			// A direct hit returns at once; otherwise the exchange catalog is searched for entries
			// that need itemId. The method then recurses on each entry's destItemId. Example: if A
			// is required to make B and B to make C, owning C makes the check for A true through
			// two levels.
			if (identifiedList.ContainsKey(itemId))
			{
				return true;	
			}

			var ES = Selririx.Framework.ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemExchangeSeriesCatalog();
			for (int i = ES.Count-1; i >= 0; --i)
			{
				var ExchangeRequiredItemId = ES[i].GetReuqiredItemId();
				if ((ExchangeRequiredItemId == itemId) && HasIdentifiedItemRelatedExchangeItem(ES[i].destItemId))
				{
					return true;
				}
			}
			
			return false;
		}
		
		public bool HasCommoditiyItem (long itemId) {
			var list = GetOwnedCommodity(false);
			// A record whose quantity is 0 or below counts as not owned, even though it stays in
			// the map.
			return commodityMap.ContainsKey(itemId) && commodityMap[itemId].quantity > 0;
		}
		
		public bool HasMessageItem (long itemId) {
			var item = GetOwnedMessageItem(itemId);
			// FirstOrDefault gives null when no message item has this itemId, so the null check
			// covers absence.
			return item != null && item.quantity > 0;
		}

		/*!
		* 指定したアイテムを所持しているか
		*/
		public bool HasItem ( long itemId )
		{

			// Message items are not part of this check; HasMessageItem covers them.
			return
				HasIdentifiedItem( itemId ) ||
				HasCommoditiyItem( itemId );
		}

		/*
		 * @ Description	：個性化アイテムの情報を取得する
		 * @ Param			: bool 情報を更新かどうか
		 * @ Return			: List<OwnedIdentifiedItem> @個性化アイテムの情報
		 */
		public List<OwnedIdentifiedItem> GetIdentifiedItem( bool refresh ) {
			// An empty list also triggers a reload, so a player with no identified items reloads
			// on every call. The live list is returned, and GainIdentified adds to it directly.
			if (refresh || identified.Count == 0) {
				identified.Clear();
				UserDataManager.Instance.GetFashionItem().ForEach(a => {
					identified.Add(a);
					latestIndex = Mathf.Max((int)a.id, latestIndex);
				});
				UserDataManager.Instance.GetInteriorItem().ForEach(a => {
					identified.Add(a);
					latestIndex = Mathf.Max((int)a.id, latestIndex);
				});
				UserDataManager.Instance.GetGardenItem().ForEach(a => {
					identified.Add(a);

					// 中身が空の花壇は初期化
					if (a.IsFlowerBedItem() && !UserDataManager.Instance.GetFlowerBedMap().ContainsKey(a.id))
					{
						// Side effect of loading: a garden item that is a flower bed with no entry
						// in the flower bed map gets one, with seedId 0, status NOTHING and
						// EstimatedAt = DateTime.MaxValue as the "nothing growing" state.
						var flowerBed = new Model.FlowerBed();
						flowerBed.ownedIdentifiedItemId = a.id;
						flowerBed.seedId = 0;     
						flowerBed.growingStatus = Kadan.NOTHING;
						flowerBed.EstimatedAt = DateTime.MaxValue;
						UserDataManager.Instance.SetFlowerBed(flowerBed);
					}

					latestIndex = Mathf.Max((int)a.id, latestIndex);
				});

				if (identified.Count > 0)
				{
					// Assigns a new list, so a list obtained earlier from GetUnusedIdentifiedItem
					// no longer matches the cache after a reload.
					unusedIdentifiedItem = identified.FindAll(obj => obj.Used() == false);
				}
				else
				{
					unusedIdentifiedItem = new List<OwnedIdentifiedItem>();
				}

				identifiedMap.Clear();
				identifiedList.Clear();
				var cnt = identified.Count;
				// Reverse loop, as in the coroutine: each identifiedList group ends up in reverse
				// order of `identified`.
				for (int i = cnt - 1; i >= 0; --i) {
					identifiedMap[identified [i].id] = identified [i];
					if (!identifiedList.ContainsKey(identified [i].itemId)) {
						identifiedList[identified [i].itemId] = new List<OwnedIdentifiedItem>();
					}
					identifiedList [identified [i].itemId].Add(identified [i]);
				}
			}
			return identified;
		}

		/*
		 * @ Description	：無形アイテムの情報を取得する
		 * @ Param			: bool 情報を更新かどうか
		 * @ Return			: List<OwnedCommodity> @無形アイテムの情報
		 */
		public List<OwnedCommodity> GetOwnedCommodity( bool refresh ) {
			// Reloads on force or when empty, pulling the five commodity tables from Rdb in a
			// fixed order.
			if (refresh || commodity.Count == 0) {
				var rdb = Rdb.Instance;
				commodity.Clear();
				rdb.GetDataSync<OwnedFoodItem>().ForEach(a => commodity.Add(a));
				rdb.GetDataSync<OwnedFlowerItem>().ForEach(a => commodity.Add(a));
				rdb.GetDataSync<OwnedFlowerSeed>().ForEach(a=> commodity.Add(a));
				rdb.GetDataSync<OwnedAthleticItem>().ForEach(a => commodity.Add(a));
				rdb.GetDataSync<OwnedGardeningItem>().ForEach(a => commodity.Add(a));
				commodityMap.Clear();
				var cnt = commodity.Count;
				// This loop runs forward, so for a duplicated itemId the last record wins here.
				// That is the opposite of the coroutine's reverse loop.
				for (int i = 0; i < cnt; ++i) {
					commodityMap[commodity [i].itemId] = commodity [i];
				}
			}
			return commodity;
		}
		
		/*
		 * @ Description	：メッセージアイテムを取得する
		 * @ Param			: bool 情報を更新かどうか
		 * @ Return			: List<OwnedMessageItem> @メッセージアイテムの情報
		 */
		public List<OwnedMessageItem> GetOwnedMessageItems( bool refresh ) {

			// An empty message list is reloaded on each call, the same lazy rule as the other
			// caches.
			if (refresh || messageItem.Count == 0) {
				messageItem = Rdb.Instance.GetDataSync<OwnedMessageItem>();
			}
			return messageItem;
		}

		/*
		 * @ Description	：未使用の個性化アイテムを取得する
		 * @ Param			: 情報を更新かどうか
		 * @ Return			: List<OwnedIdentifiedItem> @個性化アイテムの情報
		 */
		public List<OwnedIdentifiedItem> GetUnusedIdentifiedItem( bool refresh ) {
			// The first call loads only when the cache is empty; with refresh true the list is
			// then reloaded, so an empty cache is read twice.
			GetIdentifiedItem(false);
			if (refresh)
			{
				GetIdentifiedItem(refresh);
			}
			return unusedIdentifiedItem;
		}

		/*
		 * @ Description	：無形アイテムの情報を取得する
		 * @ Param			: Int64 アイテムＩＤ
		 * @ Return			: 指定した無形アイテム
		 */
		public OwnedCommodity GetCommodityItem ( long itemId ) {
			// Lookup by itemId; it returns null both when the item was never owned and when
			// nothing is loaded.
			GetOwnedCommodity(false);
			if (commodityMap.ContainsKey(itemId)) {
				return commodityMap [itemId];
			}
			return null;
		}
		
		/*
		 * @ Description	：指定したメッセージアイテムを取得する
		 * @ Param			: long アイテムＩＤ
		 * @ Return			: OwnedMessageItem 指定したメッセージアイテム
		 */
		public OwnedMessageItem GetOwnedMessageItem(long itemId)
		{
			return GetOwnedMessageItems(false).FirstOrDefault(x=>x.itemId == itemId);
		}
		
		/*
		 * @ Description	：指定した無形アイテムの数量を取得する
		 * @ Param			: Int64 アイテムＩＤ
		 * @ Return			: Int32 指定した無形アイテムの数量 
		 */
		public int GetCommodityItemCount ( long itemId ) {
			// GetCommodityItem already loads the cache. The long quantity is narrowed to int for
			// the result.
			GetOwnedCommodity(false);
			var item = GetCommodityItem(itemId);
			if (item != null) {
				return (int)item.quantity;
			}
			return 0;
		}

		/// <summary>
		/// Looks up by the owned record id, not by itemId; compare the itemId-based overloads
		/// below.
		/// </summary>
		public OwnedIdentifiedItem GetIdentifiedItemById( long id ) {
			GetIdentifiedItem(false);
			if (identifiedMap.ContainsKey(id)) {
				return identifiedMap [id];
			}
			return null;
		}

		/*
		 * @ Description	：指定した個性化アイテムの情報を取得する
		 * @ Param			: Int64 アイテムＩＤ
		 * @ Param			: List<Int64> 除外リスト
		 * @ Return			: OwnedIdentifiedItem 指定した個性化アイテムの情報
		 */
		public OwnedIdentifiedItem GetIdentifiedItem (long itemId, List<long> narrow = null) {
			// `narrow` lists record ids to skip. The result is the first remaining record in the
			// group, or null both when the itemId is absent and when every record is excluded.
			GetIdentifiedItem(false);
			if (identifiedList.ContainsKey(itemId)) {
				return identifiedList [itemId].Find(obj => {
					if (narrow != null) {
						if (narrow.Contains(obj.id)) {
							return false;
						}
					}
					return true;
				});
			}
			return null;
		}

		/*
		 * @ Description	：指定した未使用の個性化アイテムの情報を取得する
		 * @ Param			: Int64 アイテムＩＤ
		 * @ Param			: List<Int64> 除外リスト
		 * @ Return			: OwnedIdentifiedItem 指定した未使用の個性化アイテムの情報
		 */
		public OwnedIdentifiedItem GetUnusedIdentifiedItem(long itemId, List<long> narrow = null) {
			GetIdentifiedItem(false);
			if (identifiedList.ContainsKey(itemId)) {
				// Same as above, but a record must also be unused. Example: group [id 5 used, id 6
				// unused, id 7 unused] with narrow [6] returns id 7.
				return identifiedList [itemId].Find(obj => {
					if (narrow != null) {
						if (narrow.Contains(obj.id)) {
							return false;
						}
					}
					return !obj.Used();
				});
			}
			return null;
		}

		/*
		 * @ Description	：指定した個性化アイテムの情報を取得する
		 * @ Param			: Int64 アイテムＩＤ
		 * @ Param			: List<Int64> 除外リスト
		 * @ Return			: List<OwnedIdentifiedItem> 指定した個性化アイテムの情報
		 */
		public List<OwnedIdentifiedItem> GetIdentifiedItems (long itemId, List<long> narrow = null) {
			GetIdentifiedItem(false);
			if (identifiedList.ContainsKey(itemId)) {
				// Returns null when the itemId has no group, but an empty list when every record
				// is filtered out, so callers must handle both.
				return identifiedList [itemId].FindAll(obj => {
					if (narrow != null) {
						if (narrow.Contains(obj.id)) {
							return false;
						}
					}
					return true;
				});
			}
			return null;
		}

		/*
		 * @ Description	：指定した未使用の個性化アイテムの情報を取得する
		 * @ Param			: Int64 アイテムＩＤ
		 * @ Param			: List<Int64> 除外リスト
		 * @ Return			: List<OwnedIdentifiedItem> 指定した未使用の個性化アイテムの情報
		 */
		public List<OwnedIdentifiedItem> GetUnusedIdentifiedItems(long itemId, List<long> narrow = null) {
			GetIdentifiedItem(false);
			if (identifiedList.ContainsKey(itemId)) {
				// Filters by both exclusion and Used(); like the method above, it gives null for
				// an unknown itemId.
				return identifiedList [itemId].FindAll(obj => {
					if (narrow != null) {
						if (narrow.Contains(obj.id)) {
							return false;
						}
					}
					return !obj.Used();
				});
			}
			return null;
		}

		/*
		 * @ Description	：指定した未使用の個性化アイテムの数量を取得する
		 * @ Param			: Int64 アイテムＩＤ
		 * @ Param			: List<Int64> 除外リスト
		 * @ Return			: Int32 指定した個性化アイテムの数量
		 */
		public int GetUnusedIdentifiedItemsCount(long itemId, List<long> narrow = null) {
			GetIdentifiedItem(false);
			// The key check here means GetUnusedIdentifiedItems never returns null on this path,
			// so .Count is reached only with a list.
			if (identifiedList.ContainsKey (itemId)) {
				return GetUnusedIdentifiedItems(itemId, narrow).Count;
			}
			return 0;
		}

		/*
		 * @ Description	：指定した個性化アイテムの数量を取得する
		 * @ Param			: Int64 アイテムＩＤ
		 * @ Return			: Int32 指定した個性化アイテムの数量
		 */
		public int GetIdentifiedItemCount (long itemId) {
			GetIdentifiedItem(false);
			if (identifiedList.ContainsKey (itemId)) {
				// Counts used and unused records alike.
				return identifiedList [itemId].Count;
			}
			return 0;
		}

	/*
	 * @ Description	：アイテム図鑑情報を取得する
	 * @ Param			: Int64 アイテムＩＤ
	 * @ Return			: ItemArchive
	 */
	public ItemArchive GetItemArchive(long itemId) {
		// No lazy load here: archiveMap is only filled by Refresh, the coroutine, AddItemArchive
		// and GainItemArchive.
		if (archiveMap.ContainsKey(itemId)) {
			return archiveMap [itemId];
		}
		return null;
	}
	
	// アイテム図鑑情報を登録する
	// ※外部からの呼び出し禁止(GainIdentified, GainCommodity のみ使用許可)
	private void AddItemArchive( long itemId ) {
		// Skips itemIds already recorded and negative itemIds, so each item gets one archive entry
		// with its first ObtainedAt.
		if (archiveMap.ContainsKey (itemId) || itemId < 0)
			return;

		ItemArchive itemArchive = new ItemArchive();
		itemArchive.itemId = itemId;
		itemArchive.ObtainedAt = DateTime.Now;
		itemArchive.userAccountId = UserSettings.GetId();
		archiveMap.Add( itemId, itemArchive );

		// Also appended to UserDataManager's list, so both copies stay in step without a reload.
		List<ItemArchive> list = UserDataManager.Instance.GetItemArchive();
		list.Add( itemArchive );

		refreshed = false;
	}

	public DateTime GetItemObtainedAt(long itemId) {
		ItemArchive archive = GetItemArchive(itemId);
		if (archive != null)
			return archive.ObtainedAt;

		// DateTime.MaxValue stands for "never obtained".
		return DateTime.MaxValue;
	}

	/*
	 * @ Description	：最新のIDを取得する
	 * @ Return			: int INDEX
	 */
	public int GetLatestIndex () {
		// The highest record id seen while loading identified items. GainIdentified does not raise
		// it.
		return latestIndex;
	}

	//---------------------------------------------------
	//指定された個性化アイテムを獲得する
	//---------------------------------------------------
	public void GainIdentified( OwnedIdentifiedItem identifiedItem ) {

		//id
		long id = identifiedItem.itemId;

		// Only the three identified kinds are written to the local DB, each as a new concrete-type
		// copy. Any other kind skips the DB but is still added to the caches below.
		ItemModel.ItemKind type = identifiedItem.GetItemType();
		switch(type) {
		case ItemModel.ItemKind.Avatar: {
				// 権限を確かめないでDynamic生成（、指定ができない）ので
				// 同一クラスの流用ができない。ので仕方なくこうします
				var tmp = new OwnedFashionItem();
				tmp.Set( identifiedItem );
				Rdb.Instance.RegistrationDataAtLocalDB (tmp);
			}
			break;
		case ItemModel.ItemKind.Interior: {
				// 権限を確かめないでDynamic生成（、指定ができない）ので
				// 同一クラスの流用ができない。ので仕方なくこうします
				var tmp = new OwnedInteriorItem();
				tmp.Set( identifiedItem );
				Rdb.Instance.RegistrationDataAtLocalDB (tmp);
			}
			break;
		case ItemModel.ItemKind.Garden: {
			// 権限を確かめないでDynamic生成（、指定ができない）ので
			// 同一クラスの流用ができない。ので仕方なくこうします
			var tmp = new OwnedGardenItem();
			tmp.Set( identifiedItem );
			Rdb.Instance.RegistrationDataAtLocalDB (tmp);
		}
			break;
		}

		// The caches hold the passed instance, not the DB copy `tmp`. unusedIdentifiedItem and
		// latestIndex are left as they are until the next rebuild.
		AddItemArchive( identifiedItem.itemId );
		GetIdentifiedItem(false).Add( identifiedItem );
		identifiedMap[identifiedItem.id] = identifiedItem;

		if( !identifiedList.ContainsKey( id ) ) identifiedList[id] = new List<OwnedIdentifiedItem>();

		identifiedList[id].Add( identifiedItem );

		refreshed = false;
	}


	public void GainCommodity( OwnedCommodity commodity ) {

		// For an existing record, the quantity is added in place to the cached object first.
		// Example: owning 3 and gaining 2 leaves 5 before the DB write.
		OwnedCommodity owned = GetCommodityItem( commodity.itemId );

		if( owned != null ) {
			owned.quantity = owned.quantity + commodity.quantity;
		}

		ItemModel.ItemKind type = commodity.GetItemKind();


		// The existing record is saved under its concrete type. A new one is copied, saved and
		// cached; an unhandled kind does neither.
		if ( owned != null ) {
			ComodityGainIsExist( owned, type );
		}
		else {
			// DBへ保存
			ComodityGainIsNotExist( commodity, type );
		}
		
		refreshed = false;
	}
	
	private Subject<OwnedMessageItem> onUpdateMessageItem;
	public static IObservable<OwnedMessageItem> OnUpdateMessageItemAsObservable
	{
		get
		{
			// The subject is created on first access, so the OnNext calls below only fire once
			// someone has read this property.
			return Instance.onUpdateMessageItem ?? (Instance.onUpdateMessageItem = new Subject<OwnedMessageItem>());
		}
	}
	
	public void GainMessageItem( OwnedMessageItem messageItem ) {

		var rdb = Rdb.Instance;
		
		// Merges into an existing record by itemId, or adopts the passed instance as the cached
		// record.
		var owned = GetOwnedMessageItem( messageItem.itemId );

		if( owned != null ) {
			owned.quantity = owned.quantity + messageItem.quantity;
			Rdb.Instance.RegistrationDataAtLocalDB( owned );
		}
		else {
			owned = messageItem;
			Rdb.Instance.RegistrationDataAtLocalDB( messageItem );
			GetOwnedMessageItems(false).Add ( messageItem );
		}
		
		if( onUpdateMessageItem != null ) {
			// Subscribers receive the cached record, so after a merge they see the new total
			// rather than the gained amount.
			onUpdateMessageItem.OnNext( owned );
		}

		refreshed = false;
	}
	
	
	/// <summary>
	/// Copies the already-updated cached record into a new object of the kind's concrete class for
	/// the DB write; the cached object itself is not replaced.
	/// </summary>
	private void ComodityGainIsExist( OwnedCommodity owned, ItemModel.ItemKind type ) {

		switch(type) {
		case ItemModel.ItemKind.Athletics: {
				OwnedAthleticItem tmp = new OwnedAthleticItem();
				tmp.Set( owned );
				Rdb.Instance.RegistrationDataAtLocalDB( tmp );
			}
			break;
		case ItemModel.ItemKind.Food: {
				OwnedFoodItem tmp = new OwnedFoodItem();
				tmp.Set( owned );
				Rdb.Instance.RegistrationDataAtLocalDB( tmp );
			}
			break;
		case ItemModel.ItemKind.Flower: {
				OwnedFlowerItem tmp = new OwnedFlowerItem();
				tmp.Set( owned );
				Rdb.Instance.RegistrationDataAtLocalDB( tmp );
			}
			break;
		case ItemModel.ItemKind.Gardening: {
				OwnedGardeningItem tmp = new OwnedGardeningItem();
				tmp.Set( owned );
				Rdb.Instance.RegistrationDataAtLocalDB( tmp );
			}
			break;
		case ItemModel.ItemKind.Seed: {
				OwnedFlowerSeed tmp = new OwnedFlowerSeed();
				tmp.Set( owned );
				Rdb.Instance.RegistrationDataAtLocalDB( tmp );
			}
			break;
		}

	}

	/// <summary>
	/// The typed copy `tmp`, not the argument, goes into the list and the map, so later Consume
	/// calls change `tmp`.
	/// </summary>
	private void ComodityGainIsNotExist( OwnedCommodity commodity, ItemModel.ItemKind type ) {

		switch( type ) {
		case ItemModel.ItemKind.Athletics: {
				OwnedAthleticItem tmp = new OwnedAthleticItem();
				tmp.Set( commodity );
				Rdb.Instance.RegistrationDataAtLocalDB( tmp );
				GetOwnedCommodity(false).Add( tmp );
				commodityMap[commodity.itemId] = tmp;
			}
			break;
		case ItemModel.ItemKind.Flower: {
				OwnedFlowerItem tmp = new OwnedFlowerItem();
				tmp.Set( commodity );
				Rdb.Instance.RegistrationDataAtLocalDB( tmp );
				GetOwnedCommodity(false).Add( tmp );
				commodityMap[commodity.itemId] = tmp;
			}
			break;
		case ItemModel.ItemKind.Food: {
				OwnedFoodItem tmp = new OwnedFoodItem();
				tmp.Set( commodity );
				Rdb.Instance.RegistrationDataAtLocalDB( tmp );
				GetOwnedCommodity(false).Add( tmp );
				commodityMap[commodity.itemId] = tmp;
			}
			break;
		case ItemModel.ItemKind.Gardening: {
				OwnedGardeningItem tmp = new OwnedGardeningItem();
				tmp.Set( commodity );
				Rdb.Instance.RegistrationDataAtLocalDB( tmp );
				GetOwnedCommodity(false).Add( tmp );
				commodityMap[commodity.itemId] = tmp;
			}
			break;
		case ItemModel.ItemKind.Seed: {
				OwnedFlowerSeed tmp = new OwnedFlowerSeed();
				tmp.Set (commodity);
				Rdb.Instance.RegistrationDataAtLocalDB( tmp );
				GetOwnedCommodity(false).Add( tmp );
				commodityMap[commodity.itemId] = tmp;
			}
			break;
		}
	}


	// アイテム図鑑情報を手動で登録する
	public void GainItemArchive( ItemArchive data )
	{
		// Adds the entry to UserDataManager's list only if absent, but always overwrites the map
		// entry. `refreshed` is not touched here.
		Selririx.Pocoran.Utils.ListExtensions.AddIfNotExists(UserDataManager.Instance.GetItemArchive(), data);
		archiveMap[data.itemId] = data;
	}



	/// <summary>
	/// アイテムを消費する
	/// </summary>
	public void ConsumeIdentifyIdItem(List<long> ids)
	{
		// The same ids are deleted from all three identified tables, since a record's table is not
		// known here; a full reload then rebuilds every identified cache.
		Rdb.Instance.DeleteList<OwnedFashionItem>(ids.ConvertAll<object>((x) => x).ToArray());
		Rdb.Instance.DeleteList<OwnedInteriorItem>(ids.ConvertAll<object>((x) => x).ToArray());
		Rdb.Instance.DeleteList<OwnedGardenItem>(ids.ConvertAll<object>((x) => x).ToArray());
		GetIdentifiedItem(true);
		refreshed = false;
	}

	public bool ConsumeCommodityItem(RequiredItem item)
	{
		// Returns false only when no record exists. Otherwise it subtracts item.quantity in place,
		// e.g. 5 − 2 = 3, and writes the record back.
		var owned = GetCommodityItem(item.itemId);
		if (owned == null)
		{
			return false;
		}
		owned.quantity = owned.quantity - item.quantity;

		Rdb.Instance.RegistrationDataAtLocalDB(owned);

		refreshed = false;

		return true;
	}

	public bool ConsumeCommodityItem(Int64 itemId, Int64 quantity)
	{
		// Same as the RequiredItem overload, with the itemId and amount passed directly.
		var owned = GetCommodityItem(itemId);
		if (owned == null)
		{
			return false;
		}
		owned.quantity = owned.quantity - quantity;


		Rdb.Instance.RegistrationDataAtLocalDB(owned);

		refreshed = false;

		return true;
	}

	public bool ConsumeMessageItem(Int64 itemId, Int64 quantity)
	{
		// Looks up by itemId and gives false when there is no cached record; otherwise it defers
		// to the overload below.
		var owned = GetOwnedMessageItem(itemId);
		if (owned == null)
		{
			return false;
		}
		return ConsumeMessageItem( owned, quantity );
	}
	
	public bool ConsumeMessageItem( OwnedMessageItem owned, Int64 quantity )
	{
		// Subtracts in place, saves, notifies subscribers and returns true in every case.
		owned.quantity = owned.quantity - quantity;


		Rdb.Instance.RegistrationDataAtLocalDB(owned);

		refreshed = false;

		if( onUpdateMessageItem != null ) {
			onUpdateMessageItem.OnNext( owned );
		}
		
		return true;
	}

	public bool SetCommodityCount(Int64 itemId, Int64 quantity)
	{
		// Changes only the cached quantity; no Rdb write is made here.
		var owned = GetCommodityItem(itemId);
		if (owned == null)
		{
			return false;
		}
		owned.quantity = quantity;
		refreshed = false;

		return true;
	}

	public void ConsumeTicket(params long[] ids)
	{
		// An empty argument list makes no call at all.
		if(ids.Length>0){
			ConsumeTicket(Selririx.Pocoran.Utils.ListExtensions.ToList(ids));
		}
	}
	
	public void ConsumeTicket( List<long> ids )
	{
		// Removes tickets from UserDataManager's ticket list by OwnedGachaTicketId; none of this
		// class's caches hold tickets.
		UserDataManager.Instance.GetTicket().RemoveAll(a => {
			return ids.Contains(a.OwnedGachaTicketId);
		});
		refreshed = false;
	}

}
	
}
