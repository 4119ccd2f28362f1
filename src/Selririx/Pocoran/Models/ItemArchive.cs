/*
 * SQLite record, keyed by userAccountId, of an item together with the time it was obtained. For
 * Unity serialization, the callback pair keeps that time in a private string.
 */
namespace Selririx.Pocoran.Models
{
    using System;
    using UnityEngine;
    using Selririx.Pocoran.Managers;
    using Framework;
    using JsonFx.Json;
    using Selririx.Pocoran.Util;
    using Selririx.Pocoran.Utils;
    using SQLite4Unity3d;

    [Serializable]
    public class ItemArchive : RecordBase, ISerializationCallbackReceiver 
    {
        [PrimaryKey]
        public long userAccountId;
        public long itemId;

        [JsonName("obtainedAt")]
        public DateTime ObtainedAt { get; set; }

        [SerializeField]
        private string obtainedAt;

        /// <summary>
        /// Writes ObtainedAt with DateTime.ToString(), the current culture's default format, and
        /// OnAfterDeserialize parses that string back with ValueUtils.ParseDateTime.
        /// </summary>
        public virtual void OnBeforeSerialize()
        {
            this.obtainedAt = ObtainedAt.ToString();
        }

        public virtual void OnAfterDeserialize()
        {
            this.ObtainedAt = ValueUtils.ParseDateTime(this.obtainedAt);
        }
    }
}
