using System;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Model
{
    /// <summary>
    /// Raid polling result.
    /// </summary>
    [Serializable]
    public class RaidPollingResult
    {
        /// <summary>
        /// ボスのインスタンスID
        /// </summary>
        public long bossInstanceId;

        /// <summary>
        /// RaidStatus.Exists
        /// RaidStatus.Disappeared
        /// RaidStatus.Achieved
        /// </summary>
        public string status;

        /// <summary>
        /// 現在のカウント
        /// </summary>
        public int currentCount;

        /// <summary>
        /// achieveまでに必要なカウント
        /// </summary>
        public int countToArchieve;

        /// <summary>
        /// gain item list
        /// </summary>
        public StatusGain statusGain;

        /// <summary>
        /// itemid
        /// </summary>
        public long itemId;
    }
}
