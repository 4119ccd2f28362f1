using System;
using SQLite4Unity3d;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Model
{
	/// <summary>
	/// 自然オブジェクトモデル。
	/// </summary>
	[System.Serializable]
	public class NaturalObjectModel : RecordBase
	{
		/// <summary> 素材アイテムID </summary>
		[PrimaryKey]
		public long id;

		/// <summary> アイテム名 </summary>
		public string name;

		/// <summary> 配置物に割り当てられたバンドルID</summary>
		public string bundleId;

		/// <summary> 説明文 </summary>
		public string description;

		/// <summary>
		/// Territory data for the item, exposed read-only through ItemTerritoryModel. The id above
		/// is the table's primary key and must stay unique per record.
		/// </summary>
		public ItemTerritoryModel territoryModel;

		/// <summary> 素材アイテムID </summary>
		public long ItemId { get { return id; } }

		/// <summary> アイテム名 </summary>
		public string Name { get { return name; } }

		/// <summary> アセットバンドルキー </summary>
		public string BundleKey { get { return bundleId; } }

		/// <summary> 説明文 </summary>
		public string Description { get { return description; } }

		public ItemTerritoryModel ItemTerritoryModel { get { return territoryModel; } }
	}
}
