/*
 * SQLite record of one owned item instance, keyed by its own id rather than by itemId, so several
 * rows can share an itemId. It carries obtained and expiry times, kept as strings for Unity
 * serialization through ValueUtils, and a giftId where 0 means not a gift. Kind and master data
 * come from the ServerMasterManager singleton by itemId.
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

    [Serializable]
    public class OwnedIdentifiedItem : RecordBase, ISerializationCallbackReceiver
    {
        [JsonName("expiredAt")]
        public DateTime ExpiredAt { get; set; }
        [JsonName("obtainedAt")]
        public DateTime ObtainedAt { get; set; }

        [PrimaryKey]
        public long id;
        public long itemId;

        [SerializeField]
        private string obtainedAt;
        [SerializeField]
        private string expiredAt;

        public long giftId;

        /// <summary>
        /// Copies every field, including ExpiredAt and giftId, from another record.
        /// </summary>
        public void Set(OwnedIdentifiedItem data)
        {
            ExpiredAt = data.ExpiredAt;
            id = data.id;
            itemId = data.itemId;
            ObtainedAt = data.ObtainedAt;
            giftId = data.giftId;
        }

        public long GiftId { get { return giftId; } }

        /// <summary>
        /// Any non-zero giftId, negative values included, counts as a gift.
        /// </summary>
        public bool IsGift { get { return giftId != 0; } }

        /// <summary>
        /// Virtual with a default of false; this class itself never reports an item as used or
        /// newly obtained.
        /// </summary>
        public virtual bool Used()
        {
            return false;
        }

        public DateTime GetObtainedAt()
        {
            return ObtainedAt;
        }

        public virtual bool IsNewGetItem()
        {
            return false;
        }

        public Selririx.Pocoran.Model.ItemModel.ItemKind GetItemType()
        {
            return Framework.ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemKind(this.itemId);
        }

        public T GetMasterData<T>()
            where T : Selririx.Pocoran.Model.ItemModel
        {
            return Framework.ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel<T>(this.itemId);
        }

        public virtual void OnBeforeSerialize()
        {
            expiredAt = ValueUtils.DateTimeToString(this.ExpiredAt);
            obtainedAt = ValueUtils.DateTimeToString(this.ObtainedAt);
        }

        /// <summary>
        /// Unity calls this after filling both string fields, and it rebuilds both DateTime
        /// properties from them.
        /// </summary>
        public virtual void OnAfterDeserialize()
        {
            this.ExpiredAt = ValueUtils.ParseDateTime(this.expiredAt);
            this.ObtainedAt = ValueUtils.ParseDateTime(this.obtainedAt);
        }
    }
}
