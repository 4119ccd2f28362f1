/*
 * Serializable response of a user activity call; Execute applies it to the user's owned items.
 */
using System;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Model
{
	/// <summary>
	/// 他ユーザーとの交流(訪問・水まき・自然物の撤去)の結果
	/// </summary>
	[Serializable]
	public class UserActivityResponse
	{
		public UserActivityResult result;
		public Requirement requirement;
		public List<string> updatedUserCaches;

		/// <summary>
		/// 消費したものを所持から引き、手に入ったアイテムを所持に加える
		/// (ステータスは演出と一緒に StatusGain.Execute で反映する)
		/// </summary>
		public void Execute()
		{
			// Consumed items and currency are taken before obtained commodities are added, and
			// each null part is skipped. Only obtainedCommodity is applied here, not statusGain or
			// obtainedGift.
			if (requirement != null)
			{
				requirement.ConsumeCommodityItems();
				requirement.ConsumeDiamondAndCandy();
			}
			if (result != null && result.obtainedCommodity != null)
			{
				foreach (var commodity in result.obtainedCommodity)
				{
					ApplicationMonoBehaviour<OwnedItemManager>.Instance.GainCommodity(commodity);
				}
			}
		}
	}
}
