/*
 * Database record of one worn item. Its layer list is ignored as a column and stored instead as
 * comma-joined text through layerIds. itemData holds the avatar master only between CreateItemData
 * and ReleaseItemData, so comparers can sort by it.
 */
using System;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Utils;
using SQLite4Unity3d;

namespace Selririx.Pocoran.Model
{
	/// <summary>
	/// 着ているアイテム1つ(どのレイヤーを占めるか)
	/// </summary>
	[Serializable]
	public class UserOutfitData : RecordBase
	{
		[PrimaryKey]
		public long ownedIdentifiedItemId;
		public long itemId;
		public long avatarId;
		public bool changeable = true;
		[Ignore]
		public List<long> layers = new List<long>();
		/// <summary>
		/// DB保存用(カンマ区切りのレイヤー)
		/// </summary>
		public string layerIds
		{
			get { return layers == null ? null : string.Join(",", layers.ConvertAll(a => a.ToString()).ToArray()); }
			// Null or empty text gives an empty list. Otherwise each part is parsed, so "3,12"
			// becomes [3, 12], and a non-numeric part makes long.Parse throw.
			set { layers = string.IsNullOrEmpty(value) ? new List<long>() : new List<string>(value.Split(',')).ConvertAll(long.Parse); }
		}

		public ItemModelAvatar GetMaster()
		{
			return ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel<ItemModelAvatar>(itemId);
		}

		/// <summary>
		/// 並べ替え・表示の間だけ持つマスタ (CreateItemData で読み込み、ReleaseItemData で手放す)
		/// </summary>
		[Ignore]
		public ItemModelAvatar itemData { get; private set; }

		public void CreateItemData(DateTime date)
		{
			itemData = GetMaster();
		}

		public void ReleaseItemData()
		{
			itemData = null;
		}

		public UserOutfitData CreateCopy()
		{
			// MemberwiseClone shares references, so layers is copied separately to keep edits to
			// the copy away from this list; itemData stays shared.
			var copy = (UserOutfitData)MemberwiseClone();
			copy.layers = layers == null ? null : new List<long>(layers);
			return copy;
		}
	}
}
