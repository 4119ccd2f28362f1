/*
 * Links a gacha series to one prize item and resolves that item through ServerMasterManager and
 * OwnedItemManager; the typed getters check the item kind first.
 */
using System;
using HutongGames.PlayMaker;
using Selririx.Framework;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Util;

namespace Selririx.Pocoran.Models
{
	[Serializable]
	public class GachaSeriesCatalog
	{
		/// <summary>ガシャID</summary>
		public Int64 seriesId;

		/// <summary>商品</summary>
		public Int64 prizeItemId;

		/// <summary>表示順</summary>
		public Int64 displayOrder;

		/// <summary>アイテム種別※種別以外のIDだと取得失敗するのでnullを返す。</summary>
		public ItemModel.ItemKind GetItemType()
		{
			return ServerMasterManager.Instance.GetItemKind(prizeItemId);
		}

		/// <summary>商品マスタ取得 Categorized</summary>
		public ItemModelCategorized GetItemModelCategorized()
		{
			// Returns null for any kind other than Avatar, so callers must check the result before
			// use.
			if (GetItemType() == ItemModel.ItemKind.Avatar) {
				return ServerMasterManager.Instance.GetItemModel<ItemModelCategorized>(prizeItemId);
			}
			return null;
		}

		/// <summary>インテリアマスタ</summary>
		public ItemModelTerritory GetInterirorMaster()
		{
			// Same guard for Interior items, returning the territory model or null.
			if (GetItemType() == ItemModel.ItemKind.Interior)
			{
				return ServerMasterManager.Instance.GetItemModel<ItemModelTerritory>(prizeItemId);
			}
			return null;
		}

		/// <summary>所有しているか</summary>
		public Boolean Has()
		{
			// Ownership is checked by the prize item id alone.
			return OwnedItemManager.Instance.HasIdentifiedItem(prizeItemId);
		}

		/// <summary>商品マスタ取得</summary>
		public ItemModel GetItemMaster()
		{
			return ServerMasterManager.Instance.GetItemModel(prizeItemId);
		}
	}
}
