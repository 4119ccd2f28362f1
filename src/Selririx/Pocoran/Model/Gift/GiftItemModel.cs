/*
 * Wraps one gift entry: the item's master data, looked up by id when the object is built, the
 * owned item id, whether the gift was received, and the gacha series the item traces back to.
 * Placement reads the item's placement on every access. Gacha resolves its series only on first
 * access and keeps the result, null included. FindGachaSeries follows chains of item exchanges
 * backwards until it reaches an item placed in a gacha.
 */
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Model.Gift
{
	/// <summary>
	/// Gift item model.
	/// </summary>
	public class GiftItemModel
	{
		private ItemModelAvailable itemModel;
		private long ownedItemId;

		public GiftItemModel(long itemId, long ownedItemId, bool isGiftRecieved)
		{
			this.itemModel = ServerMasterManager.Instance.GetItemModel<ItemModelAvailable>(itemId);
			this.ownedItemId = ownedItemId;
			this.IsGiftRecieved = isGiftRecieved;
		}

		/// <summary>
		/// アイテムモデルを取得する
		/// </summary>
		public ItemModelAvailable Item
		{
			get
			{
				return this.itemModel;
			}
		}

		/// <summary>
		/// 配置データを取得する
		/// </summary>
		public PlacementModel Placement
		{
			get
			{
				return this.itemModel.GetPlacement();
			}
		}

		/// <summary>
		/// ガチャシリーズデータを取得する
		/// 空の場合は取得できなかった時
		/// </summary>
		public GachaSeries Gacha
		{
			get
			{
				// A separate flag is kept because null is a valid cached answer; testing
				// cachedGachaSeries for null would run the search again on each access.
				if (!this.isGachaSeriesBuilded)
				{
					this.cachedGachaSeries = this.FindGachaSeries(this.itemModel);
					this.isGachaSeriesBuilded = true;
				}
				return this.cachedGachaSeries;
			}
		}

		private GachaSeries cachedGachaSeries = null;
		private bool isGachaSeriesBuilded = false;

		public long OwnedItemId
		{
			get
			{
				return this.ownedItemId;
			}
		}

		public bool IsGiftRecieved
		{
			get;
			private set;
		}

		/// <summary>
		/// ガチャシリーズの取得したアイテムを取得した場合はガチャシリーズを返却する
		/// ※アイテム所持状況はチェックしない
		/// </summary>
		/// <returns>The gacha series.</returns>
		private GachaSeries FindGachaSeries(ItemModelAvailable itemModel)
		{
            var placement = itemModel != null ? itemModel.GetPlacement() : null;

			if (placement == null)
			{
				return null;
			}
			// ガチャシリーズ
			if (placement.IsTypeGacha)
			{
				return ServerMasterManager.Instance.GetGachaSeries(placement.VendorId);
			}
			else
			{
				// アイテム交換シリーズ
				var itemExchangeSeries = ServerMasterManager.Instance.GetItemExchangeSeries(placement.VendorId);
				// For an exchange placement, VendorId names the exchange series. The catalog entry
				// that produces this item gives the required item, and that item's series is
				// resolved recursively. Example: item A is exchanged from item B, and B is placed
				// in gacha G, so the result is G.
				var itemExchangeCatalogs = itemExchangeSeries.GetCatalog();
				foreach (var itemExchangeCatalog in itemExchangeCatalogs)
				{
					if (itemExchangeCatalog.destItemId == itemModel.id)
					{
						var requiredItemId = itemExchangeCatalog.GetReuqiredItemId();
						var requiredModel =
							ServerMasterManager.Instance.GetItemModel<ItemModelAvailable>(requiredItemId);
						return this.FindGachaSeries(requiredModel);
					}
				}
			}
			// Reached when the exchange catalog has no entry whose destination is this item.
			return null;
		}
	}
}
