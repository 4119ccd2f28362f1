using System;
using Selririx.Pocoran.Utils;
using SQLite4Unity3d;

namespace Selririx.Pocoran.Model
{
	/// <summary>
	/// 友だちが選んだコーデの着せ替えアイテム (UserOutfitData の ownedIdentifiedItemId をカンマ区切りで) を端末のDBに残す
	/// </summary>
	[Serializable]
	public class UserOutfitDataForOther : RecordBase
	{
		/// <summary>
		/// Keyed by album, so each album keeps one comma-separated item list row.
		/// </summary>
		[PrimaryKey]
		public long albumId;
		public string ownedIdentifiedItemIds;
	}
}
