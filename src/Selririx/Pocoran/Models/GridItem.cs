/*
 * Database record of an item placed on a grid, with its territory, coordinates and rotation.
 * GetMaster resolves the territory item master, and GetPosition narrows the stored long
 * coordinates into an int grid position.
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
	/// 部屋・庭に置いたアイテム
	/// </summary>
	[Serializable]
	public class GridItem : RecordBase
	{
		[PrimaryKey]
		public long ownedIdentifiedItemId;
		public long itemId;
		public long territoryId;
		public long x;
		public long y;
		public long z;
		public long rotation;

		public ItemModelTerritory GetMaster()
		{
			return ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel<ItemModelTerritory>(itemId);
		}

		public IsometricPosition GetPosition()
		{
			return new IsometricPosition((int)x, (int)y, (int)z);
		}
	}
}
