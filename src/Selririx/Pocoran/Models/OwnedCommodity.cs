/*
 * SQLite record, keyed by itemId, of a held quantity of one commodity item and the time it was
 * obtained. Item kind and master data come from the ServerMasterManager singleton by itemId. For
 * Unity serialization, the callback pair stores the obtained time as a string through ValueUtils.
 */
namespace Selririx.Pocoran.Models
{
    using System;
    using UnityEngine;
    using Selririx.Pocoran.Managers;
    using Selririx.Framework;
    using JsonFx.Json;
    using Selririx.Pocoran.Util;
    using Selririx.Pocoran.Utils;
    using SQLite4Unity3d;

    public class OwnedCommodity : RecordBase, ISerializationCallbackReceiver 
    {
        [PrimaryKey]
        public long itemId;
        public long quantity;

        [JsonName("obtainedAt")]
        public DateTime ObtainedAt { get; set; }

        [SerializeField]
        string obtainedAt;

        /// <summary>
        /// Copies itemId, quantity and ObtainedAt from another record, field by field.
        /// </summary>
        public void Set(OwnedCommodity data)
        {
            itemId = data.itemId;
            quantity = data.quantity;
            ObtainedAt = data.ObtainedAt;
        }
 
        public Selririx.Pocoran.Model.ItemModel.ItemKind GetItemKind()
        {
            return Framework.ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemKind(this.itemId);
        }

        public T GetItemModel<T>()
            where T : Selririx.Pocoran.Model.ItemModel
        {
            return Framework.ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel<T>(this.itemId);
        }

        public DateTime GetObtainedAt()
        {
            return ObtainedAt;
        }

        /// <summary>
        /// Unity runs this before serializing, so the string field holds the current ObtainedAt
        /// when it is written.
        /// </summary>
        public virtual void OnBeforeSerialize()
        {
            this.obtainedAt = ValueUtils.DateTimeToString(this.ObtainedAt);
        }

        public virtual void OnAfterDeserialize()
        {
            this.ObtainedAt = ValueUtils.ParseDateTime(this.obtainedAt);
        }
    }
}
