/*
 * Owned garden item backed by a territory master. It counts as used while the user data shows it
 * placed in the garden, and as new when obtained after the last garden browse time.
 */
using System;
using Selririx.Framework;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Models
{
	/// <summary>
	/// 所持している庭アイテム(1つずつ個別)
	/// </summary>
	[Serializable]
	public class OwnedGardenItem : OwnedIdentifiedItem
	{
		public ItemModelTerritory GetMaster()
		{
			return GetMasterData<ItemModelTerritory>();
		}

		/// <summary>
		/// 庭に置いているか
		/// </summary>
		public override bool Used()
		{
			return ApplicationMonoBehaviour<UserDataManager>.Instance.IsGardenItemUsed(id);
		}

		/// <summary>
		/// 最後に一覧を見た後に手に入れたか
		/// </summary>
		public override bool IsNewGetItem()
		{
			return BrowsStatusManager.Instance.Get(BrowsStatusManager.Key.GardenIten) < GetObtainedAt();
		}

		/// <summary>
		/// アイテムのカテゴリのタブキー({category}-{subCategory})
		/// </summary>
		public string GetCategoryTabKey()
		{
			ItemModelTerritory master = GetMaster();
			// The tab key is built from category and subcategory through the shared format, and is
			// null when the master is missing.
			return master == null ? null : string.Format(ItemModelCategorized.TabFormat, master.GetCategory(), master.GetSubCategory());
		}

		public bool IsFlowerBedItem()
		{
			ItemModelTerritory master = GetMaster();
			// A missing master counts as not a flower bed.
			return master != null && master.IsFlowerBed();
		}
	}
}
