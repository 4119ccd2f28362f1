/*
 * Database record of a natural object on an island, keyed by its own id. GetMasterData looks up
 * the master by naturalObjectId, and GetPosition converts the stored coordinates into a grid
 * position.
 */
using System;
using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Utils;
using SQLite4Unity3d;

namespace Selririx.Pocoran.Models
{
	/// <summary>
	/// 島に生えている自然物(草・石など)
	/// </summary>
	[Serializable]
	public class UserIslandNaturalObject : RecordBase
	{
		[PrimaryKey]
		public long id;
		public long naturalObjectId;
		public long territoryId;
		public long x;
		public long y;
		public long z;

		public NaturalObjectModel GetMasterData()
		{
			return ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetNaturalObject(naturalObjectId);
		}

		public IsometricPosition GetPosition()
		{
			return new IsometricPosition((int)x, (int)y, (int)z);
		}
	}
}
