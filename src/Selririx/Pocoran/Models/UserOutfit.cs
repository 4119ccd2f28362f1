/*
 * One avatar's worn items plus a lazily built, non-serialized list of distinct attributes taken
 * from the item masters. The list is built on the first GetAttributes call and reused until
 * InvalidateAttributes or RefreshAttribute, so code that changes items must invalidate it.
 */
using System;
using System.Collections.Generic;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Models
{
	/// <summary>
	/// アバター1体分の着ているアイテム
	/// </summary>
	[Serializable]
	public class UserOutfit
	{
		public long avatarId;
		public long userAccountId;
		public List<UserOutfitData> items = new List<UserOutfitData>();

		[NonSerialized]
		private List<string> attributes;

		public UserOutfit CreateCopy()
		{
			var copy = new UserOutfit();
			copy.avatarId = avatarId;
			copy.userAccountId = userAccountId;
			// Each item is copied through UserOutfitData.CreateCopy. The attribute cache is not
			// carried over and is rebuilt on demand.
			copy.items = new List<UserOutfitData>();
			foreach (var item in items)
			{
				copy.items.Add(item.CreateCopy());
			}
			return copy;
		}

		/// <summary>
		/// 着ている所持アイテムID
		/// </summary>
		public List<long> GetEquipedIdentifiedId()
		{
			return items.ConvertAll(a => a.ownedIdentifiedItemId);
		}

		/// <summary>
		/// 着ているアイテムのマスタID
		/// </summary>
		public List<long> GetEquipedItemId()
		{
			return items.ConvertAll(a => a.itemId);
		}

		/// <summary>
		/// 同じアイテムを着ているか(アバターは問わない)
		/// </summary>
		public bool CheckSameItem(UserOutfit other)
		{
			// Equal counts plus every one of the other outfit's ids being present means the same
			// set, unless ids repeat. The avatar is not compared here.
			if (other == null || other.items.Count != items.Count)
			{
				return false;
			}
			var ids = GetEquipedIdentifiedId();
			foreach (var item in other.items)
			{
				if (!ids.Contains(item.ownedIdentifiedItemId))
				{
					return false;
				}
			}
			return true;
		}

		public bool IsEquals(UserOutfit other)
		{
			return other != null && other.avatarId == avatarId && CheckSameItem(other);
		}

		/// <summary>
		/// 着ているアイテムの属性(モーションの絞り込みに使う)
		/// </summary>
		public List<string> GetAttributes()
		{
			if (attributes == null)
			{
				RefreshAttribute();
			}
			return attributes;
		}

		public void RefreshAttribute()
		{
			attributes = new List<string>();
			foreach (var item in items)
			{
				ItemModelAvatar master = item.GetMaster();
				// Items without a master or without attributes are skipped.
				if (master == null || master.GetAttributes() == null)
				{
					continue;
				}
				foreach (var attribute in master.GetAttributes())
				{
					if (!attributes.Contains(attribute))
					{
						attributes.Add(attribute);
					}
				}
			}
		}

		public void InvalidateAttributes()
		{
			attributes = null;
		}
	}
}
