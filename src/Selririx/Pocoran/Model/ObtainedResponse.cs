/*
 * Applies a purchase, exchange, gacha or present outcome to the locally held items, or builds such
 * an outcome without a server reply. Execute first takes away what `requirement` says was spent,
 * then has `result` remove the spent identified items and add the gains, and then refreshes
 * `OwnedItemManager`. The `CreateDummy` overloads build a response from an exchange catalog entry,
 * a gacha series, shop items or presents. Each overload fills `result` through
 * `ObtainedResult.AddDummy` and records which owned identified items count as spent.
 */
namespace Selririx.Pocoran.Model
{
	using System;
	using System.Collections.Generic;

	using Selririx.Framework;
	using Selririx.Pocoran.Controllers.Profile;
	using Selririx.Pocoran.Controllers.Common;
	using Selririx.Pocoran.Manager;
	using Selririx.Pocoran.Managers;
	using Selririx.Pocoran.Models;
	using Selririx.Pocoran.Controller;
	using Selririx.Pocoran.Utils;

	using UnityEngine;

	/// <summary>
	/// ガチャガシャ結果.
	/// </summary>
	public class ObtainedResponse {

		/// <summary>
		/// 獲得物品
		/// </summary>
		public ObtainedResult	result		= null;
		/// <summary>
		/// 消費物品
		/// </summary>
		public Requirement		requirement	= null;
		/// <summary>
		/// 更新されたユーザキャッシュ
		/// </summary>
		public List<string>		updatedUserCaches;

		/// <summary>
		/// DBを更新します.
		/// </summary>
		public void Execute()
		{
			// Spending runs before gaining, and each half is skipped when its object is null. For
			// example, a present response has no requirement, so it only gains.
			if( requirement != null )
			{
				requirement.ConsumeDiamondAndCandy();
				requirement.ConsumeCommodityItems();
			}
			if( result != null )
			{
				result.ConsumeIdentifiedItems();
				result.GainItems();
			}

			// The refresh runs even when both `requirement` and `result` are null.
			SingletonMonoBehaviour<OwnedItemManager>.Instance.Refresh();
		}

		/// <summary>
		/// 排出されたアイテムの品質を返す
		/// </summary>
		public int GetRare()
		{
			// Requires `result` to be set. The long rarity is narrowed to int. Gacha dummies set
			// it to 1, 2 or 3.
			return (int)result.rarity;
		}

		/// <summary>
		/// ダミーのオブジェクトを生成
		/// </summary>
		/// <param name="item">Item.</param>
		public static ObtainedResponse CreateDummy( ItemExchangeSeriesCatalog item )
		{
			// 使用したアイテム
			List<long> ownedIdentifiedItemIds = new List<long>();
			long gainItemId = item.destItemId;
			if( item.requirement != null && item.requirement.requiredItems != null && item.requirement.requiredItems.Count > 0 )
			{
				SingletonMonoBehaviour<OwnedItemManager>.Instance.GetIdentifiedItem(true);
				foreach( RequiredItem req in item.requirement.requiredItems )
				{
					if(req.IsIdentifiedItem())
					{
						// The ids already picked are passed in, so that earlier requirements'
						// picks are kept apart. The loop then takes the first `quantity` entries;
						// for example, a quantity of 2 takes indices 0 and 1. At least that many
						// unused items must be returned.
						var unuseditems = req.GetUnusedIdentifiedItems(ownedIdentifiedItemIds);
						for(int i=0; i<req.quantity; i++)
						{
							var temp = unuseditems[i];
							ownedIdentifiedItemIds.Add(temp.id);
						}
					}
				}
			}

			ObtainedResponse res = new ObtainedResponse();
			ObtainedResult obtained = new ObtainedResult();
			// The catalog entry's own Requirement object is stored, not a copy of it.
			res.requirement		= item.requirement;
			res.result			= obtained;
			
			obtained.spendOwnedIdentifiedItemIds = ownedIdentifiedItemIds;
			// The spent ids go into `result`, so `Execute` consumes them through
			// `ConsumeIdentifiedItems`.
			obtained.AddDummy(item.destItemId);

			return res;
		}

		/// <summary>
		/// ダミーのオブジェクトを生成
		/// </summary>
		/// <param name="series">Gacha series.</param>
		public static ObtainedResponse CreateDummy( GachaSeries series, List<OwnedTicket> ticket, bool isDiamond )
		{
			// ガチャからランダムにアイテム
			ObtainedResponse		res				= new ObtainedResponse();
			// Random.Range with int bounds excludes the upper bound, so the index runs from 0 to
			// Count-1. The catalog must not be empty.
			GachaSeriesCatalog		catalog			= series.GetCatalog()[ UnityEngine.Random.Range( 0, series.GetCatalog().Count ) ];
			List<long>				ticketIds		= new List<long>();

			ObtainedResult			gained			= new ObtainedResult();
			gained.AddDummy( catalog.prizeItemId );
			res.result = gained;

			// ガチャ終了時のチケット使用
			res.requirement = new Requirement();
			// A diamond draw records only the diamond cost. A ticket draw leaves the requirement
			// empty and spends the tickets through the result's spent-id list instead.
			if( isDiamond ) {
				// ダイヤを使用する場合、ガチャにあるダイヤ数を設定
				res.requirement.diamond = series.requirement.diamond;
			} else {
				ticketIds								= new List<long>();
				// Only the quantity of the first required item is read. At least that many tickets
				// must be passed in.
				int size								= (int)series.requirement.requiredItems[ 0 ].quantity; // 必要量
				// Sorts the caller's list in place, by ascending displayOrder, so the
				// lowest-ordered tickets are spent first. For example, with a size of 2 and orders
				// 5, 1, 3, the tickets with orders 1 and 3 are used.
				ticket.Sort( ( x, y ) => (int)x.displayOrder - (int)y.displayOrder );
				for (int i = 0; i < size; i++) {
					ticketIds.Add( ticket[i].OwnedGachaTicketId );
				}
				res.result.spendOwnedIdentifiedItemIds = ticketIds;
			}

			// The integer overload returns 1, 2 or 3.
			gained.rarity = UnityEngine.Random.Range( 1, 4 );

			return res;
		}

		/// <summary>
		/// ダミーのオブジェクトを生成
		/// </summary>
		/// <param name="items">Items.</param>
		public static ObtainedResponse CreateDummy( params ShopItem[] items )
		{
			// ショップ
			ObtainedResponse	res		= new ObtainedResponse();
			// Each shop item adds one dummy gain, and the costs of all items add up in one
			// Requirement.
			res.result    = new ObtainedResult();	// 獲得

			res.requirement = new Requirement();
			res.requirement.requiredItems = new List<RequiredItem>();

			List<long>			spendOwnedIdentifiedItemIds		= new List<long>();

			foreach (ShopItem item in items)
			{
				res.result.AddDummy( item.itemId );

				// サーバと同様にダイヤ消費＆キャンディ消費リクエストを作成する
				res.requirement.diamond += item.requirement.diamond;
				res.requirement.candy += item.requirement.candy;
				// 必要物品を作成して詰めておく
				if( item.requirement != null && item.requirement.requiredItems != null && item.requirement.requiredItems.Count > 0 ) {
					SingletonMonoBehaviour<OwnedItemManager>.Instance.GetIdentifiedItem(true);
					// Every item's required items are gathered, so `ConsumeCommodityItems` sees
					// all of them in `Execute`.
					res.requirement.requiredItems.AddRange( item.requirement.requiredItems );
					foreach (RequiredItem req in item.requirement.requiredItems) {
						if(req.IsIdentifiedItem()) {
							// One spent list is shared by all items, so an owned item picked for
							// one shop item is passed as already picked for the next.
							var unuseditems = req.GetUnusedIdentifiedItems(spendOwnedIdentifiedItemIds);
							for(int i=0; i<req.quantity; i++) {
								OwnedIdentifiedItem temp = unuseditems[i];
								spendOwnedIdentifiedItemIds.Add(temp.id);
							}
						}
					}
				}
			}
			// ダミーの使用アイテムを作成
			res.result.spendOwnedIdentifiedItemIds = spendOwnedIdentifiedItemIds;
			return res;
		}
		/// <summary>
		/// ダミーのオブジェクトを生成
		/// </summary>
		/// <param name="presents">Presents.</param>
		public static ObtainedResponse CreateDummy( params UserPresent[] presents )
		{
			// Presents set no requirement, so `Execute` only applies gains.
			ObtainedResponse	res		= new ObtainedResponse();
			res.result    = new ObtainedResult();
			foreach (UserPresent item in presents)
			{
				// A present that is neither an item nor diamonds is counted as candy.
				if (item.IsItem())
				{
					// ダミーのアイテムデータを作成する
					res.result.AddDummy( item.itemId );
				}
				else if (item.IsDiamond())
				{
					res.result.obtainedDiamond += item.point;
				}
				else
				{
					res.result.obtainedCandy += item.point;
				}
			}
			return res;
		}
	}
}
