/*
 * Satisfies an obstacle-removal condition when the player's outfit holds any item whose itemId is
 * in itemIds. With no ids configured, it is always satisfied.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Models;
using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Controllers;

namespace Selririx.Pocoran.Controer
{
	/// <summary>
	/// 指定のアイテムを装備している状態なら、解除.
	/// </summary>
	[Serializable]
	public class OutfitRemoveCondition : PlayerBasedRemoveCondition
	{
		[SerializeField]
		private List<Int64> itemIds;

		/// <summary>
		/// スーツ装備
		/// </summary>
		/// <returns><c>true</c>, if satisfy was ised, <c>false</c> otherwise.</returns>
		/// <param name="player">Player.</param>
		/// <param name="removable">Removable.</param>
		public override bool IsSatisfy (OutingPlayerController player, RemovableObstacle removable)
		{
			if(itemIds.IsNullOrEmpty()){ return true; }

			var items = player.Outfit.items;
			// Returns on the first worn item found in the list. If none match, or the outfit is
			// empty, the result is false.
			for (int i = 0; i < items.Count; i++) 
			{ 
				if(itemIds.Contains(items[i].itemId))
				{
					return true;
				}
			}
			return false;
		}
	}
}
