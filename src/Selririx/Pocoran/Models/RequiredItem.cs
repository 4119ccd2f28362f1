/*
 * Describes one item cost, made of an ID, a quantity and an evolution level. It answers ownership
 * questions by looking the ID up in the master data from ServerMasterManager and in the player's
 * holdings in OwnedItemManager. The master item model decides whether the ID is an identified,
 * commodity or ticket item. That choice picks which owned count is used and whether an owned list
 * can be returned at all.
 */
using System;
using System.Collections.Generic;

using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Models {
	/// <summary>
	/// 必要ミエル.
	/// </summary>
	[Serializable]
	public class RequiredItem {
		/// <summary>
		/// アイテムID.
		/// </summary>
		public long itemId;
		/// <summary>
		/// 数量.
		/// </summary>
		public long quantity;
		/// <summary>
		/// 進化済みの段数（変身アイテムの場合のみ.
		/// </summary>
		public long evolutionLevel;

		public ItemModel.ItemKind GetItemType() {
			return ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemKind(itemId);
		}
		public bool IsIdentifiedItem() {
			ItemModel item = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel(itemId);
			return item.IsIdentifiedItem;
		}
		public bool IsCommodityItem() {
			ItemModel item = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel(itemId);
			return item.IsCommodityItem;
		}
		public bool IsTicketItem() {
			ItemModel item = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel(itemId);
			return item.IsTicketItem;
		}

		public void ConsumeCommodityItem() {
			ApplicationMonoBehaviour<OwnedItemManager>.Instance.ConsumeCommodityItem(this);
		}

		/// <summary>
		/// Returns null for anything that is not an identified item; narrow is passed on to the
		/// manager unchanged.
		/// </summary>
		public List<OwnedIdentifiedItem> GetUnusedIdentifiedItems(List<long> narrow = null) {
			if (IsIdentifiedItem()) {
				return ApplicationMonoBehaviour<OwnedItemManager>.Instance.GetUnusedIdentifiedItems(itemId, narrow);
			}
			else {
				return null;
			}
		}

		public OwnedCommodity GetRequiremntCommodityItem() {
			if (IsCommodityItem()) {
				return ApplicationMonoBehaviour<OwnedItemManager>.Instance.GetCommodityItem(itemId);
			}
			else {
				return null;
			}
		}

		/// <summary>
		/// 購入可能かどうかを取得
		/// </summary>
		/// <param name="count">購入数</param>
		/// <returns>購入可能ならば真</returns>
		public bool IsBuyable(int count = 1) {
			// Needs an owned count of at least quantity times count: with quantity 3 and count 2,
			// six unused identified items or six commodities are required. Any other kind, such as
			// a ticket item, stays false.
			bool isBuyable = false;
			if (IsIdentifiedItem()) {
				int _count = ApplicationMonoBehaviour<OwnedItemManager>.Instance.GetUnusedIdentifiedItemsCount(itemId);
				isBuyable = (_count >= quantity * count);
			}
			else if (IsCommodityItem()) {
				int _count = ApplicationMonoBehaviour<OwnedItemManager>.Instance.GetCommodityItemCount(itemId);
				isBuyable = (_count >= quantity * count);
			}
			return isBuyable;
		}

		public string GetName() {
			return ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel(itemId).GetItemName();
		}
		/// <summary>
		/// Anything that is not an identified item, ticket items included, falls back to the
		/// commodity count.
		/// </summary>
		public int GetItemCount() {
			if (IsIdentifiedItem()) {
				return ApplicationMonoBehaviour<OwnedItemManager>.Instance.GetUnusedIdentifiedItemsCount(itemId);
			}
			else {
				return ApplicationMonoBehaviour<OwnedItemManager>.Instance.GetCommodityItemCount(itemId);
			}
		}
	}
}
