/*
 * Item model that adds placement and rarity data and drops placement data that failed to parse.
 */
using System;

using UnityEngine;

using SQLite4Unity3d;
using JsonFx.Json;

using Selririx.Framework;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Managers;

namespace Selririx.Pocoran.Model
{
	[Serializable]
	public class ItemModelAvailable : ItemModel
	{
		public PlacementModel placement;
		public int rarity = 0;

		public PlacementModel GetPlacement()
		{
			return placement;
		}

		public int GetRarity(){
			return rarity;
		}

		/// <summary>
		/// Nulling a placement with HasValue false lets callers test placement against null instead
		/// of checking HasValue.
		/// </summary>
		public override void OnAfterDeserialize()
		{
			base.OnAfterDeserialize ();
			// パース失敗
			if(placement != null && !placement.HasValue)
			{
				placement = null;
			}
		}
	}
}
