/*
 * Pairs a task's recruitment info with the ids of the players taking part, with no behaviour of
 * its own.
 */
using System.Collections.Generic;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Managers.Outing
{
    public class FieldTaskState
    {
        /// <summary>
        /// 依頼タスク募集情報
        /// </summary>
        public FieldTaskStartingInfo taskInfo;

        /// <summary>
        /// 参加プレイヤーId
        /// </summary>
        public List<int> playerIds;
    }
}
