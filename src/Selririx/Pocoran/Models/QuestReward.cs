/*
 * Reward entry that is a diamond or an item depending on the sign of itemId, with value as the
 * amount in both cases. Item rewards resolve their kind and master data through the
 * ServerMasterManager singleton.
 */
namespace Selririx.Pocoran.Models
{
    using System;
    using UnityEngine;
    using Selririx.Framework;
    using Selririx.Pocoran.Managers;
    using Selririx.Pocoran.Model;

    [System.Serializable]
    public class QuestReward
    {
        //  itemId が 0 以下であればダイヤ
        public long itemId;

        public long value;

        /// <summary>
        /// IsDiamond and IsItem are exact complements, so every reward is one or the other.
        /// </summary>
        public bool IsDiamond()
        {
            return itemId <= 0;
        }

        public bool IsItem()
        {
            return itemId > 0;
        }

        public long GetItemId()
        {
            return itemId;
        }

        //  報酬がダイヤだった場合、数量が戻ります
        public long GetDiamondValue()
        {
            return value;
        }

        //  報酬がアイテムだった場合、数量が戻ります
        public long GetItemValue()
        {
            return value;
        }

        public ItemModel.ItemKind GetItemType()
        {
            return ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemKind(GetItemId());
        }

        public T GetItemMaster<T>()
            where T : ItemModel
        {
            return ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel<T>(GetItemId());
        }

        /// <summary>
        /// Overwrites both ref arguments with the master's name and bundleId. The master is
        /// dereferenced directly, so a null lookup throws NullReferenceException.
        /// </summary>
        public void SetItemMasterData<T>(ref string name, ref string path)
            where T : ItemModel
        {
            var itemMaster = this.GetItemMaster<T>();
            name = itemMaster.name;
            path = itemMaster.bundleId;
        }

    }
}
