/*
 * Records what a response gained and spent, and writes it into the local item, ticket, status and
 * flower-bed stores. `ConsumeIdentifiedItems` removes the spent identified items and a gacha
 * ticket. `GainItems` adds the items, tickets, message items and archive entries, adds the
 * diamonds and candy to the user status and saves it, then creates an empty flower bed for each
 * gained flower-bed territory item. `AddDummy` fills the same fields for locally built responses:
 * it sorts the item into the identified list or the commodity list by master data, and archives
 * each item id the user does not hold yet once.
 */
namespace Selririx.Pocoran.Model
{
	using System;
	using System.Collections.Generic;

	using Selririx.Framework;
	using Selririx.Pocoran.Managers;
	using Selririx.Pocoran.Models;
	using Selririx.Pocoran.Controller;
	using Selririx.Pocoran.Utils;
	
	using UnityEngine;
	
	/// <summary>
	/// 獲得結果.
	/// </summary>
	public class ObtainedResult {
		/// <summary>
		/// 取得した鑑定アイテム.
		/// </summary>
		public OwnedIdentifiedItem	obtainedIdentifiedItem		= null;
		/// <summary>
		/// 取得した複数鑑定アイテム.
		/// </summary>
		public List<OwnedIdentifiedItem>	obtainedIdentifiedItems	= null;
		/// <summary>
		/// 取得したコモディティアイテム.
		/// </summary>
		public OwnedCommodity		obtainedCommodity			= null;
		/// <summary>
		/// 取得したコモディティアイテム複数.
		/// </summary>
		public List<OwnedCommodity>	obtainedCommodities			= null;
		/// <summary>
		/// 獲得したガチャ券情報.
		/// </summary>
		public List<OwnedTicket>	obtainedGachaTickets		= null;

		/// <summary>
		/// 取得したメッセージアイテムリスト.
		/// </summary>
		public List<OwnedMessageItem>	obtainedMessageItems		= null;
		
		/// <summary>
		/// 使用した鑑定アイテムのID.
		/// </summary>
		public List<long>			spentIdentifiedItemIds		= null;
		/// <summary>
		/// 消費した鑑定アイテム.
		/// </summary>
		public List<long>			spendOwnedIdentifiedItemIds	= null;
		
		/// <summary>
		/// 取得したダイヤ
		/// </summary>
		public long					obtainedDiamond				= 0;
		/// <summary>
		/// 取得したきゃんでぃ
		/// </summary>
		public long					obtainedCandy				= 0;
		
		/// <summary>
		/// 品質
		/// </summary>
		public long					rarity						= 0;
		/// <summary>
		/// 獲得したアイテムの図鑑情報.
		/// </summary>
		public ItemArchive			itemArchive					= null;
		/// <summary>
		/// 獲得したアイテムの図鑑情報（複数）.
		/// </summary>
		public List<ItemArchive>	itemArchives				= null;

		/// <summary>
		/// 使用したガチャ券のID
		/// </summary>
		public long					spentOwnedGachaTicketId		= 0;
		
		/// <summary>
		/// DBを更新します.
		/// </summary>
		public void ConsumeIdentifiedItems()
		{
			// nullかcountで判定
			if (spendOwnedIdentifiedItemIds != null && spendOwnedIdentifiedItemIds.Count > 0)
			{
				// The `spendOwnedIdentifiedItemIds` list takes precedence.
				// `spentIdentifiedItemIds` is consumed only when that list is null or empty, so
				// the two lists are never both consumed.
				SingletonMonoBehaviour<OwnedItemManager>.Instance.ConsumeIdentifyIdItem(spendOwnedIdentifiedItemIds);
			}
			else if (spentIdentifiedItemIds != null && spentIdentifiedItemIds.Count > 0)
			{
				SingletonMonoBehaviour<OwnedItemManager>.Instance.ConsumeIdentifyIdItem(spentIdentifiedItemIds);
			}
			// The ticket check is separate from the lists above, and 0 means no ticket was spent.
			if (spentOwnedGachaTicketId > 0)
			{
				// ガチャチケットの場合 spentOwnedGachaTicketId に入ってくる
				SingletonMonoBehaviour<OwnedItemManager>.Instance.ConsumeTicket(new List<long>{spentOwnedGachaTicketId});
			}
		}

		/// <summary>
		/// DBを更新します.
		/// </summary>
		public void GainItems()
		{
			// If both the single field and the list field are set, both are applied.
			if (obtainedIdentifiedItem != null)
			{
				SingletonMonoBehaviour<OwnedItemManager>.Instance.GainIdentified(obtainedIdentifiedItem);
			}
			if (obtainedIdentifiedItems != null)
			{
				foreach (OwnedIdentifiedItem item in obtainedIdentifiedItems)
				{
					SingletonMonoBehaviour<OwnedItemManager>.Instance.GainIdentified(item);
				}
			}
			if (obtainedCommodity != null)
			{
				SingletonMonoBehaviour<OwnedItemManager>.Instance.GainCommodity(obtainedCommodity);
			}
			if (obtainedCommodities != null)
			{
				foreach (OwnedCommodity item in obtainedCommodities)
				{
					SingletonMonoBehaviour<OwnedItemManager>.Instance.GainCommodity(item);
				}
			}
			// Gacha tickets are added through `UserDataManager`, not `OwnedItemManager`.
			if (obtainedGachaTickets != null) {
				SingletonMonoBehaviour<UserDataManager>.Instance.AddTicket( obtainedGachaTickets.ToArray() );
			}
			if (obtainedMessageItems != null)
			{
				for (int i = 0; i < obtainedMessageItems.Count; i++)
				{
					SingletonMonoBehaviour<OwnedItemManager>.Instance.GainMessageItem(obtainedMessageItems[i]);
				}
			}
			if (itemArchive != null)
			{
				SingletonMonoBehaviour<OwnedItemManager>.Instance.GainItemArchive(itemArchive);
			}
			if (itemArchives != null)
			{
				foreach (ItemArchive items in itemArchives)
				{
					SingletonMonoBehaviour<OwnedItemManager>.Instance.GainItemArchive(items);
				}
			}
			
			{
				// The status is saved to the local DB even when both amounts are 0.
				UserStatus status	= SingletonMonoBehaviour<UserDataManager>.Instance.GetStatus();
				status.diamond		+= obtainedDiamond;
				status.candy		+= obtainedCandy;
				SingletonMonoBehaviour<Rdb>.Instance.RegistrationDataAtLocalDB( status );
			}

			// 鑑定済みアイテム取得時に、花壇情報更新処理を追加
			List<OwnedIdentifiedItem> identified_items = GetIdentifiedItems();
			// `GetIdentifiedItems` returns null rather than an empty list when there is nothing,
			// which `IsNullOrEmpty` covers.
			if (!identified_items.IsNullOrEmpty())
			{
				for (int i = 0; i < identified_items.Count; ++i)
				{
					// For each flower-bed territory item, a bed is stored with seed 0, status
					// `NOTHING` and EstimatedAt set to DateTime.MaxValue.
					ItemModelTerritory territory = identified_items[i].GetMasterData<ItemModelTerritory>();
					if (territory != null && territory.IsFlowerBed() == true)
					{
						FlowerBed m_bed = new FlowerBed();
						m_bed.ownedIdentifiedItemId = identified_items[i].id;
						m_bed.seedId = 0;
						m_bed.growingStatus = Kadan.NOTHING;
						m_bed.EstimatedAt = System.DateTime.MaxValue;
						UserDataManager.Instance.SetFlowerBed(m_bed);
					}
				}
			}
		}
		
		// 単発・複数がまとめて取れるようにします。
		public List<OwnedIdentifiedItem> GetIdentifiedItems() {
			// The single item takes precedence. When both the single field and the list are set,
			// only the single item is returned, so `GainItems` creates a flower bed for that one
			// alone.
			if (obtainedIdentifiedItem != null)
			{
				List<OwnedIdentifiedItem> items = new List<OwnedIdentifiedItem>();
				items.Add( obtainedIdentifiedItem );
				return items;
			} else if (obtainedIdentifiedItems != null && obtainedIdentifiedItems.Count > 0) {
				return obtainedIdentifiedItems;
			}
			return null;
		}
		
		// 新たなアイテムを取得していたらtrueを返す
		public bool isNewItemGet() {
			
			// アイテム(identified_item, commodity)の図鑑情報(ItemArchive)の有無を取得している
			// item,itemArchivesはnullになる場合がある
			if( itemArchive != null || ( itemArchives != null && itemArchives.Count > 0 ))
				return true;
			else
				return false;
		}
		
		/// <summary>
		/// ダミーのアイテム情報を作成
		/// </summary>
		/// <param name="itemId">Item identifier.</param>
		public void AddDummy( long itemId )
		{
			ItemModel.ItemKind itemKind = SingletonMonoBehaviour<ServerMasterManager>.Instance.GetItemKind(itemId);
			// The archive list is created before branching, so the `TrueForAll` duplicate checks
			// below can run on the first call.
			if (itemArchives == null)
			{
				itemArchives = new List<ItemArchive>(); 
			}

			ItemModel model = SingletonMonoBehaviour<ServerMasterManager>.Instance.GetItemModel( itemId );
			// Master data decides the kind. Identified items go to `obtainedIdentifiedItems`, and
			// all other items go to `obtainedCommodities`.
			if (model.IsIdentifiedItem)
			{
				///鑑定済み
				OwnedIdentifiedItem item_data = new OwnedIdentifiedItem();
				// The id is taken from the manager's latest index, and the expiry is set to the
				// local current time.
				item_data.id = OwnedItemManager.Instance.GetLatestIndex();
				item_data.itemId = itemId;
				item_data.ExpiredAt = DateTime.Now;
				if (obtainedIdentifiedItems == null)
				{
					obtainedIdentifiedItems = new List<OwnedIdentifiedItem>();
				}
				obtainedIdentifiedItems.Add(item_data);

				// アーカイブに商品がすでに登録されていないかチェック
				if(!OwnedItemManager.Instance.HasIdentifiedItem(itemId)
				   && itemArchives.TrueForAll(a=>a.itemId!=itemId))
				{
					// 手持ちのアーカイブテーブルになければ、アーカイブが登録される
					ItemArchive archive = new ItemArchive();
					// An archive entry is added only when the user holds no such item and this
					// result has not archived the id yet. For example, calling AddDummy(5) twice
					// for an unowned item 5 gives two identified entries but only one archive
					// entry.
					archive = new ItemArchive();
					archive.itemId = itemId;
					archive.ObtainedAt = DateTime.Now;
					archive.userAccountId = UserSettings.GetId();
					itemArchives.Add(archive);
				}
			}
			else
			{
				///未鑑定
				OwnedCommodity item_data = new OwnedCommodity();
				item_data.itemId = itemId;
				// Each call adds its own entry with quantity 1, without merging. Two calls for the
				// same id give two entries.
				item_data.quantity = 1;

				if (obtainedCommodities == null)
				{
					obtainedCommodities = new List<OwnedCommodity>();
				}
				obtainedCommodities.Add(item_data);

				// アーカイブに商品がすでに登録されていないかチェック
				if(!OwnedItemManager.Instance.HasCommoditiyItem(itemId)
				   && itemArchives.TrueForAll(a=>a.itemId!=itemId))
				{
					// 手持ちのアーカイブテーブルになければ、アーカイブが登録される
					ItemArchive archive = new ItemArchive();
					// Follows the same rule as the identified branch, but checks ownership with
					// `HasCommoditiyItem`.
					archive.itemId = itemId;
					archive.ObtainedAt = DateTime.Now;
					archive.userAccountId = UserSettings.GetId();
					itemArchives.Add(archive);
				}
			}
		}
	}
}
