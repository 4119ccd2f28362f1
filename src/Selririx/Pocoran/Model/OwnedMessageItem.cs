/*
 * Persisted record, keyed by itemId, of a quantity held of one item. GetItemModel fetches that
 * item's master entry as ItemModelLimited from the ServerMasterManager singleton.
 */
namespace Selririx.Pocoran.Model
{
    using System;
    using UnityEngine;
    using Selririx.Pocoran.Util;
    using Selririx.Pocoran.Model;
    using Selririx.Pocoran.Utils;
    using Selririx.Pocoran.Managers;
    using SQLite4Unity3d;

    [Serializable]
    public class OwnedMessageItem : RecordBase
    {
        [PrimaryKey]
        public long itemId;
        public long quantity;

        public ItemModelLimited GetItemModel()
        {
            return Framework.ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel<ItemModelLimited>(itemId);
        }
    }
}
