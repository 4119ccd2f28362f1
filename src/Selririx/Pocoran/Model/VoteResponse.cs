/*
 * Holds the result of a vote: the reward item id, the commodities received and the commodities
 * spent. GetItemModel looks up the reward item in the server master data as whatever ItemModel
 * subtype the caller chooses.
 */
using System;
using System.Collections.Generic;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Model
{
    /// <summary>
    /// 投票Response
    /// </summary>
    [Serializable]
    public class VoteResponse
    {
        /// <summary>
        /// 報酬アイテムId
        /// </summary>
        public long presentItemId;
		
        /// <summary>
        /// 報酬アイテムリスト
        /// </summary>
        public List<OwnedCommodity> ownedCommodities;
		
        /// <summary>
        /// 消費したアイテム一覧
        /// </summary>
        public List<OwnedCommodityResult> spentCommodities;
		
        public T GetItemModel<T>() where T : ItemModel
        {
            // T only decides the type returned; the lookup key is always presentItemId.
            return ServerMasterManager.Instance.GetItemModel<T>(presentItemId);
        }
    }
}
