/*
 * Owned interior item backed by a territory master. It counts as used while the user data shows it
 * placed in the room, and as new when its obtain time is later than the stored interior browse
 * time.
 */
using System;
using Selririx.Framework;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Models
{
	/// <summary>
	/// 所持しているインテリアアイテム(1つずつ個別)
	/// </summary>
	[Serializable]
	public class OwnedInteriorItem : OwnedIdentifiedItem
	{
		public ItemModelTerritory GetMaster()
		{
			return GetMasterData<ItemModelTerritory>();
		}

		/// <summary>
		/// 部屋に置いているか
		/// </summary>
		public override bool Used()
		{
			return ApplicationMonoBehaviour<UserDataManager>.Instance.IsRoomItemUsed(id);
		}

		/// <summary>
		/// 最後に一覧を見た後に手に入れたか
		/// </summary>
		public override bool IsNewGetItem()
		{
			return BrowsStatusManager.Instance.Get(BrowsStatusManager.Key.InteriorItem) < GetObtainedAt();
		}
	}
}
