/*
 * Serializable list of unlocked entries for one kind. Each entry resolves its item model from the
 * server master on every access instead of storing it.
 */
using System;
using System.Collections.Generic;
using Selririx.Pocoran.Managers;

namespace Selririx.Pocoran.Model
{
	/// <summary>
	/// レベルアップで解放されるアイテム(種類ごと)
	/// </summary>
	[Serializable]
	public class UnlockedItem
	{
		[Serializable]
		public class Entry
		{
			public int order;
			public long itemId;

			public ItemModel model
			{
				get { return ServerMasterManager.Instance.GetItemModel(itemId); }
			}
		}

		public string kind;
		public List<Entry> list = new List<Entry>();
	}
}
