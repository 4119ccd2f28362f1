/*
 * Serializable time window whose dates Unity stores as the private strings startAt and endAt. The
 * serialization callbacks convert between these strings and the StartAt and EndAt properties, and
 * IsOpen tests a given time against that window.
 */
using System;
using JsonFx.Json;
using UnityEngine;
using Selririx.Framework;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Util;

namespace Selririx.Pocoran.Models {
    [Serializable]
    public class GachaTrialSchedule : ISerializationCallbackReceiver
    {
        /// <summary>開始日時</summary>
        [SerializeField]
        private string startAt;

        /// <summary>終了日時</summary>
        [SerializeField]
        private string endAt;

        /// <summary>開始日時</summary>
        [JsonName("startAt")]
        public DateTime StartAt { get; set; }

        /// <summary>終了日時</summary>
        [JsonName("endAt")]
        public DateTime EndAt { get; set; }

        /// <summary>開催期間内か</summary>
        public Boolean IsOpen(DateTime now)
        {
            // Inclusive at both ends: a now equal to StartAt or EndAt counts as open.
            if (StartAt > now)
            {
                return false;
            }

            if (EndAt < now)
            {
                return false;
            }

            return true;
        }

        #region ISerializationCallbackReceiver
        public virtual void OnBeforeSerialize()
        {
            startAt  = ValueUtils.DateTimeToString(StartAt);
            endAt    = ValueUtils.DateTimeToString(EndAt);
        }

        public virtual void OnAfterDeserialize()
        {
            // Restores the DateTime properties after Unity loads the strings, so IsOpen reads
            // current values.
            StartAt = ValueUtils.ParseDateTime(startAt);
            EndAt   = ValueUtils.ParseDateTime(endAt);
        }
        #endregion ISerializationCallbackReceiver
    }
}
