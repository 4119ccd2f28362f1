/*
 * Database record of one island territory and its floor position, which always has height zero.
 */
using System;
using Selririx.Pocoran.Utils;
using SQLite4Unity3d;

namespace Selririx.Pocoran.Models
{
	/// <summary>
	/// ユーザーの島(庭の区画)
	/// </summary>
	[Serializable]
	public class UserIsland : RecordBase
	{
		[PrimaryKey]
		public long territoryId;
		public long x;
		public long y;

		public IsometricPosition GetPosition()
		{
			return new IsometricPosition((int)x, (int)y, 0);
		}
	}
}
