using System;
using System.Collections.Generic;
using UnityEngine;

using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Util;

namespace Selririx.Pocoran.Models {
	/// <summary>
	/// ItemExchangeのシリーズ.
	/// </summary>
	[Serializable]
	public class ItemExchangeSeries : UnityEngine.ISerializationCallbackReceiver {
		/// <summary>
		/// シリーズID
		/// </summary>
		public long seriesId;
		/// <summary>
		/// シリーズ名.
		/// </summary>
		public string name;
		/// <summary>
		/// 広告画像の URL.
		/// </summary>
		public string imageUrl;
		/// <summary>
		/// 公開開始日時.
		/// </summary>
		[SerializeField]
		string startAt;
		/// <summary>
		/// JsonFx fills this property through the startAt key. Unity's serializer fills the string
		/// field instead, which OnAfterDeserialize then parses.
		/// </summary>
		[JsonFx.Json.JsonName("startAt")]
		public DateTime StartAt {
			get;
			set;
		}
		/// <summary>
		/// 公開終了日時.
		/// </summary>
		[SerializeField]
		string endAt;
		[JsonFx.Json.JsonName("endAt")]
		public DateTime EndAt {
			get;
			set;
		}
		/// <summary>
		/// 交換アイテムリスト.
		/// </summary>
		public List<ItemExchangeSeriesCatalog> catalogs;

		/// <summary>
		/// 交換に必要なアイテムIDのリスト
		/// </summary>
		private List<long> requiredItemIds = new List<long>();

		/// <summary>
		/// 期間中ならtrueを返す.
		/// </summary>
		/// <returns>期間中かどうか</returns>
		/// <param name="now">基準になる日時.</param>
		public bool IsPeriod(DateTime now) {
			// Both bounds are inclusive: an instant exactly equal to StartAt or EndAt counts as in
			// period.
			if (StartAt > now)
				return false;
			if (EndAt < now)
				return false;
			return true;
		}
		/// <summary>
		/// 開始日から1週間以内ならばtrue
		/// </summary>
		/// <returns>The new.</returns>
		/// <param name="now">現在時刻</param>
		public bool IsNew(DateTime now) {
			// Days truncates toward zero, so 7 days 23 hours still gives 7 and counts as new. A
			// StartAt in the future gives a negative value and also returns true.
			return (now - StartAt).Days <= 7;
		}

		/// <summary>
		/// カタログを設定
		/// </summary>
		public void SetSeriesCatalog(List<ItemExchangeSeriesCatalog> catalogs) {
			// 表示順位でソート
			this.catalogs = catalogs;
			// Sorts the caller's list in place, in ascending displayOrder. this.catalogs is that
			// same list object, not a copy.
			catalogs.Sort((ItemExchangeSeriesCatalog x, ItemExchangeSeriesCatalog y) => (int)x.displayOrder - (int)y.displayOrder);

			// ナビゲーション状態を識別するためのIDのりすとをクリア
			requiredItemIds.Clear();
			foreach (var catalog in catalogs) {
				// A catalog with no required items contributes -1 here, so -1 can appear among the
				// ids.
				requiredItemIds.AddIfNotExists(catalog.GetReuqiredItemId());
			}
		}

		/// <summary>
		/// カタログを取得
		/// </summary>
		public List<ItemExchangeSeriesCatalog> GetCatalog() {
			return catalogs;
		}

		public List<long> GetRequiredItemIds() {
			return requiredItemIds;
		}

		/// <summary>
		/// 移動が可能かどうかを取得
		/// </summary>
		/// <returns>移動可能ならば true</returns>
		/// <param name="now">期間判定用の日時情報</param>
		/// <param name="itemIds">移動先のアイテムを識別するためのID</param>
		public bool IsMoveEnable(DateTime now, List<long> itemIds) {
			// Outside the period this is always false. An empty itemIds also gives false.
			if (IsPeriod(now)) {
				foreach (var id in itemIds) {
					if (requiredItemIds.Contains(id))
						return true;
				}
			}
			return false;
		}

		/// <summary>Raises the before serialize event.</summary>
		public virtual void OnBeforeSerialize() {
			// Unity serializes only the string fields, so the DateTime properties are mirrored
			// into them before saving.
			startAt = ValueUtils.DateTimeToString(StartAt);
			endAt = ValueUtils.DateTimeToString(EndAt);
		}
		/// <summary>Raises the after deserialize event.</summary>
		public virtual void OnAfterDeserialize() {
			// Both fields must hold parseable text, because StartAt and EndAt are not nullable
			// here, unlike in ShopItem.
			StartAt = ValueUtils.ParseDateTime(startAt);
			EndAt = ValueUtils.ParseDateTime(endAt);
		}
	}

	/// <summary>
	/// ItemExchangeのシリーズカタログ.
	/// </summary>
	[Serializable]
	public class ItemExchangeSeriesCatalog {
		/// <summary>
		/// アイテム交換ID
		/// </summary>
		public long itemExchangeId;
		/// <summary>
		/// 交換アイテムシリーズID
		/// </summary>
		public long seriesId;
		/// <summary>
		/// 獲得アイテムID
		/// </summary>
		public long destItemId;
		/// <summary>
		/// カタログの表示順位
		/// </summary>
		public long displayOrder;
		/// <summary>
		/// 交換に必要なコスト.
		/// </summary>
		public Requirement requirement;


		/// もっといいやり方がある気がしなくもないが、タブとかでがっつり分けちゃってるのでこのままにする
		/// <summary>
		/// アイテムタイプを取得
		/// </summary>
		/// <returns>マスタにある情報を元にアイテムのタイプを返す</returns>
		public ItemModel.ItemKind GetItemKind() {
			return ServerMasterManager.Instance.GetItemKind(destItemId);
		}

		/// <summary>
		/// アイテムマスターを取得
		/// </summary>
		/// <returns>ジェネリックで実装</returns>
		public T GetMaster<T>() where T : ItemModel {
			return ServerMasterManager.Instance.GetItemModel<T>(destItemId);
		}

		/// <summary>
		/// アイテムマスターを取得
		/// </summary>
		/// <returns>アバター or インテリアのデータを返す</returns>
		public ItemModel GetMaster() {
			ItemModel res = null;
			// Kinds other than Avatar, Interior and Garden leave the result null.
			switch (GetItemKind()) {
			case ItemModel.ItemKind.Avatar:
				res = GetMaster<ItemModelCategorized>();
				break;

			case ItemModel.ItemKind.Interior:
			case ItemModel.ItemKind.Garden:
				res = GetMaster<ItemModelTerritory>();
				break;
			}
			return res;
		}

		/// <summary>
		/// requiredItem のアイテム情報を取得
		/// </summary>
		/// <returns>アイテムモデルを取得, requiredItemが取得できなかったらnullを返す</returns>
		public ItemModelCategorized GetRequirementItemMaster() {
			// Only the first required item is inspected. Any later entries are ignored here and in
			// the methods below.
			var requiredItems = requirement.requiredItems;
			if (requiredItems.Count == 0) {
				Debug.Log("requiredItems.count = 0");
				return null;
			}

			long id = requiredItems[0].itemId;
			var type = ServerMasterManager.Instance.GetItemKind(id);
			ItemModelCategorized res = null;
			switch (type) {
			case ItemModel.ItemKind.Avatar:
				res = ServerMasterManager.Instance.GetItemModel<ItemModelCategorized>(id);
				break;

			case ItemModel.ItemKind.Interior:
			case ItemModel.ItemKind.Garden:
				res = ServerMasterManager.Instance.GetItemModel<ItemModelTerritory>(id);
				break;
			}
			return res;
		}

		/// <summary>
		/// 交換可能かを判定
		/// </summary>
		/// <returns>必要な「かけら」の枚数が所持していたら true でそれいがいなら false</returns>
		public bool IsExchange() {
			var requiredItems = requirement.requiredItems;
			if (requiredItems.Count == 0) {
				// No required items means there is nothing to pay, so the exchange counts as
				// possible.
				return true;
			}

			RequiredItem ri = requiredItems[0];
			return ri.IsBuyable();
		}

		/// <summary>
		/// 消費する等 ItemModel.ItemType の名前を取得
		/// </summary>
		/// <returns>消費するアイテムのモデルから ItemName を取得</returns>
		public string GetRequiredItemName() {
			var requiredItems = requirement.requiredItems;
			if (requiredItems.Count == 0) {
				return string.Empty;
			}

			RequiredItem ri = requiredItems[0];
			return ri.GetName();
		}

		public long GetReuqiredItemId() {
			var requiredItems = requirement.requiredItems;
			if (requiredItems.Count == 0) {
				// -1 marks "no required item", and SetSeriesCatalog stores it as an id.
				return -1;
			}

			RequiredItem ri = requiredItems[0];
			return ri.itemId;
		}
	}
}
