using System;
using System.Collections.Generic;

using UnityEngine;

using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Util;

namespace Selririx.Pocoran.Models {
	[Serializable]
	public class ShopItem : ISerializationCallbackReceiver {
		/// <summary>
		/// 購入可能な ShopItem のID.
		/// </summary>
		public long shopItemId;
		/// <summary>
		/// アイテムID.
		/// </summary>
		public long itemId;
		/// <summary>
		/// アイテム名.
		/// </summary>
		public string name;
		/// <summary>
		/// UserGift等に使うID. itemIdとは別
		/// </summary>
		public string bundleId;
		/// <summary>
		/// 必要ミエル数
		/// </summary>
		public Requirement requirement;
		/// <summary>
		/// 在庫.
		/// </summary>
		public List<Stock> stocks;
		/// <summary>
		/// Not referenced in this class, and kept only as deserialized data.
		/// </summary>
		public long order;
		/// <summary>
		/// 公開開始日時.
		/// </summary>
		[SerializeField]
		string startAt;
		[JsonFx.Json.JsonName("startAt")]
		public DateTime? StartAt {	// nullがある!!!
			get;
			set;
		}
		/// <summary>
		/// 公開終了日時.
		/// </summary>
		[SerializeField]
		string endAt;
		[JsonFx.Json.JsonName("endAt")]
		public DateTime? EndAt {
			get;
			set;
		}

		/// <summary>
		/// マスタモデルの一時格納用
		/// </summary>
		Selririx.Pocoran.Model.ItemModel cachedItemModel;

		/// <summary>
		/// 期間中ならtrueを返す.
		/// </summary>
		/// <returns>期間中かどうか</returns>
		/// <param name="currentDateTime">基準になる日時.</param>
		public bool IsPeriod(DateTime currentDateTime) {
			if (StartAt != null) {
				// Both bounds are inclusive: a time equal to StartAt or EndAt is in period.
				if (currentDateTime < StartAt.Value) {
					return false;
				}

			}

			if (EndAt != null) {
				if (currentDateTime > EndAt.Value) {
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// 必要レベルに達しているか
		/// </summary>
		/// <returns>必要レベルに達していたらtrue</returns>
		public bool IsLevelEnough() {
			// A missing requirement means there is no level requirement.
			return requirement == null || requirement.IsLevelEnough();
		}

		public long GetRequiremntLevel() {
			// Reports 0 when there is no requirement, matching IsLevelEnough.
			return requirement == null ? 0 : requirement.levelCapacity;
		}

		/// <summary>
		/// 購入可能かどうか.
		/// </summary>
		public bool IsBuyable() {
			Stock stock = this.GetCurrentStock();
			// A null stock means no stock limit applies, so only the requirement is checked.
			if (stock != null && !stock.Buyable(itemId, shopItemId)) {
				return false;
			}
			return requirement == null || requirement.IsBuyable();
		}

		/// <summary>
		/// 売り切れかどうか
		/// </summary>
		/// <returns>売り切れないなら true</returns>
		public bool IsStock() {
			Stock stock = GetCurrentStock();
			// Returns true when no stock entry applies, for example when stocks is empty or no
			// stock level is met.
			return stock == null || stock.Buyable(itemId, shopItemId);
		}

		/// <summary>
		/// その時点での在庫情報を取得
		/// </summary>
		/// <returns>現在の条件にいちばん合った在庫情報</returns>
		public Stock GetCurrentStock() {
			if (stocks != null && stocks.Count > 0) {
				// FindLast picks the last entry whose level is met, so list order decides which
				// stock tier applies.
				return stocks.FindLast(obj => obj.EnoughLevel());
			}
			else {
				return null;
			}
		}

		/// <summary>
		/// 商品なアイテムのモデルを取得。装備アイテムとか、洋服だったりとかのデータ。
		/// </summary>
		public Selririx.Pocoran.Model.ItemModel GetItemModel() {
			// Only a non-null result is cached, so a missing master entry is looked up again on
			// every call. The cache is not cleared if itemId changes.
			if (cachedItemModel == null) {
				cachedItemModel = ServerMasterManager.Instance.GetItemModel(itemId);
			}
			return cachedItemModel;
		}
		public T GetItemModel<T>() where T : Selririx.Pocoran.Model.ItemModel {
			// An as-cast, so it returns null when the model is not a T.
			return GetItemModel() as T;
		}

		/// <summary>
		/// アイテム名の取得。
		/// </summary>
		/// <returns>名前があればそれを・なければアイテムモデルの名前</returns>
		public string GetName() {
			// A null or empty name falls back to the master item name.
			if (!string.IsNullOrEmpty(name)) {
				return name;
			}
			else {
				return GetItemModel().GetItemName();
			}
		}

		/// <summary>
		/// bundleId を取得。未設定の場合はアイテムモデルの表示用 bundleId を返す
		/// </summary>
		/// <returns>bundleId</returns>
		public string GetBundleId() {
			// A null or empty bundleId falls back to the master display bundle id.
			if (!string.IsNullOrEmpty(bundleId)) {
				return bundleId;
			}
			else {
				return GetItemModel().GetDispBundleId();
			}
		}

		/// <summary>
		/// アイテムの種類を求める関数。フレームワークのコンパチを保つ為に残しておりますが大体同じなので、出来ればGetItemModel() で使用してください。
		/// </summary>
		public string GetItemKind() {
			return GetItemModel().GetKind();
		}

		/// <summary>
		/// 識別アイテムかどうか.
		/// </summary>
		/// <returns><c>true</c>, if identified item was ised, <c>false</c> otherwise.</returns>
		public bool IsIdentifiedItem() {
			return GetItemModel().IsIdentifiedItem;
		}
		/// <summary>
		/// 汎用アイテムかどうか.
		/// </summary>
		public bool IsCommodityItem() {
			return GetItemModel().IsCommodityItem;
		}
		/// <summary>
		/// 汎用アイテムの場合は汎用アイテムとしての数を求める。
		/// 識別アイテムの場合は識別アイテムとしての所持数を求める。
		/// チケットアイテムの場合は所持チケット数を求める。
		/// </summary>
		public int GetItemCount() {
			// Checked in order: commodity, identified, then ticket. The first matching kind
			// decides the count, and other kinds give 0.
			if (IsCommodityItem()) {
				return ApplicationMonoBehaviour<OwnedItemManager>.Instance.GetCommodityItemCount(itemId);
			}
			if (IsIdentifiedItem()) {
				return ApplicationMonoBehaviour<OwnedItemManager>.Instance.GetIdentifiedItemCount(itemId);
			}
			if (GetItemModel().IsTicketItem) {
				var tickets = ApplicationMonoBehaviour<UserDataManager>.Instance.GetTicket();
				// Each ticket entry with the same itemId counts as one, whatever its other fields
				// hold.
				return tickets.FindAll(ticket => ticket.itemId == itemId).Count;
			}
			return 0;
		}
		/// <summary>
		/// 庭で使用するアイテムかどうか.
		/// </summary>
		public bool IsGardenItem() {
			return GetItemModel().IsGardenItem;
		}
		/// <summary>
		/// 競技で使用するアイテムかどうか.
		/// </summary>
		public bool IsAthleticsItem() {
			return GetItemModel().IsAthleticsItem;
		}
		/// <summary>
		/// 園芸で使用するアイテムかどうか.
		/// </summary>
		public bool IsGardeningItem() {
			return GetItemModel().IsGardeningItem;
		}

		/// <summary>Raises the before serialize event.</summary>
		public virtual void OnBeforeSerialize() {
			// Unity serializes only the string fields, so the nullable DateTimes are written into
			// them first.
			startAt = ValueUtils.DateTimeToString(StartAt);
			endAt = ValueUtils.DateTimeToString(EndAt);
		}
		/// <summary>Raises the after deserialize event.</summary>
		public virtual void OnAfterDeserialize() {
			// The Opt parser is used because either bound may be absent, giving null.
			StartAt = ValueUtils.ParseDateTimeOpt(startAt);
			EndAt = ValueUtils.ParseDateTimeOpt(endAt);
		}
	}
}
