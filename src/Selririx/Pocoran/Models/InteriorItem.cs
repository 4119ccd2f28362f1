using System;

using JsonFx.Json;

using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Models {
	[Serializable]
	public class InteriorItem : ShopItem {
		/// <summary>
		/// This is an as-cast, so it returns null when the master model is not ItemModelTerritory.
		/// </summary>
		public ItemModelTerritory GetModel() {
			return GetItemModel<ItemModelTerritory>();
		}

		/// <summary>
		/// カテゴリのタグ名.
		/// </summary>
		public string GetCategory() {
			// Reads the fields directly, whereas FashionItem goes through getter methods.
			return GetModel().category;
		}

		/// <summary>
		/// サブカテゴリのタグ名.
		/// </summary>
		public string GetSubCategory() {
			return GetModel().subCategory;
		}

		/// <summary>
		/// Gets the color tag name.
		/// </summary>
		/// <returns>The color tag name.</returns>
		public string GetColorTagName() {
			var groupInfo = GetModel().GetColorInfo();
			if (groupInfo != null) {
				var tagInfo = groupInfo.GetTagInfoModel();
				return tagInfo.ShowName;
			}
			else {
				return "−";
			}
		}

		/// <summary>
		/// Gets the season tag name.
		/// </summary>
		/// <returns>The season tag name.</returns>
		public string GetSeasonTagName() {
			// With no season group, the item is labelled all-year rather than given a dash.
			var groupInfo = GetModel().GetSeasonInfo();
			if (groupInfo != null) {
				var tagInfo = groupInfo.GetTagInfoModel();
				return tagInfo.ShowName;
			}
			else {
				return "通年";
			}
		}

		/// <summary>
		/// Gets the item tag name.
		/// </summary>
		/// <returns>The item tag name.</returns>
		public string GetItemTypeTagName() {
			var groupInfo = GetModel().GetTypeInfo();
			if (groupInfo != null) {
				var tagInfo = groupInfo.GetTagInfoModel();
				return tagInfo.ShowName;
			}
			else {
				return "−";
			}
		}

		/// <summary>
		/// Gets the tokusyu tag name.
		/// </summary>
		/// <returns>The tokusyu tag name.</returns>
		public string GetTokusyuTagName() {
			var groupInfo = GetModel().GetTokusyuInfo();
			if (groupInfo != null) {
				var tagInfo = groupInfo.GetTagInfoModel();
				return tagInfo.ShowName;
			}
			else {
				return "−";
			}
		}

		/// <summary>
		/// 必要ミエル数
		/// </summary>
		/// <returns>The diamond.</returns>
		public long GetDiamond() {
			return requirement.diamond;
		}

		/// <summary>
		/// 所持数の取得
		/// </summary>
		public int GetOwnedItemCount() {
			// Counts owned identified items by itemId, not by shopItemId.
			return ApplicationMonoBehaviour<OwnedItemManager>.Instance.GetIdentifiedItemCount(itemId);
		}

	}
}
