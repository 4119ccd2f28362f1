/*
 * Owned avatar item whose use and newness come from shared managers. It counts as used when the
 * user data says some avatar wears its id. It counts as new when it was obtained after the stored
 * avatar item browse time.
 */
using System;
using Selririx.Framework;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Models
{
	/// <summary>
	/// 所持しているアバターアイテム(1つずつ個別)
	/// </summary>
	[Serializable]
	public class OwnedFashionItem : OwnedIdentifiedItem
	{
		public ItemModelAvatar GetMaster()
		{
			return GetMasterData<ItemModelAvatar>();
		}

		/// <summary>
		/// どれかのアバターが着ているか
		/// </summary>
		public override bool Used()
		{
			return ApplicationMonoBehaviour<UserDataManager>.Instance.IsAvatarItemUsed(id);
		}

		/// <summary>
		/// 最後に一覧を見た後に手に入れたか
		/// </summary>
		public override bool IsNewGetItem()
		{
			return BrowsStatusManager.Instance.Get(BrowsStatusManager.Key.AvatarItem) < GetObtainedAt();
		}

		public string GetKey()
		{
			return id.ToString();
		}

		public string GetCategory()
		{
			ItemModelAvatar master = GetMaster();
			// A missing master yields an empty string rather than null.
			return master == null ? string.Empty : master.GetCategory();
		}
	}
}
