/*
 * Response shapes for choosing and starting field tasks. FieldTaskResponse wraps a FieldTaskResult
 * with a requirement and updated user caches. FieldTaskStartingResponse wraps a status-checked
 * starting result whose body holds the task code, prize group, spent commodities, expiry time and
 * any additional condition.
 */
using System;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Models
{
    /// <summary>
    /// タスク選択や開始させたときの結果
    /// </summary>
    public class FieldTaskResponse
    {
        public FieldTaskResult result;
        public Requirement requirement;
        public UserCache[] updatedUserCaches;
    }

    public class FieldTaskResult
    {
        public FieldObjectInstance fieldObjectInstance;
        public StatusGain statusGain;
        public OwnedCommodity[] obtainedCommodities;
        public OwnedIdentifiedItem[] obtainedIdentifiedItems;
        public OwnedMessageItem[] obtainedMessageItems;
        public int obtainedEventPoint;
        public string callbackURLPath;
    }

    public class FieldTaskStartingResponse
    {
        /// <summary>
        /// 参加結果だけからは失敗パターンがわからないので、最後発行したcancellationTokenをもとにAPIで取る
        /// </summary>
        public FieldTaskStartingResult result;
        public Requirement requirement;
        public UserCache[] updatedUserCaches;
    }

    public class FieldTaskStartingResult
    {
        public string status;
        public FieldTaskStartingInfo body;

        // 参加成功
        public bool IsStartingSuccess
        {
            get
            {
                // The status comparison is exact; a null or unrecognized status leaves both flags
                // false.
                return status == "success";
            }
        }

        // 参加失敗, まだクールダウン中
        public bool IsNotYetReadyForRecast
        {
            get
            {
                return status == "not_yet_ready";
            }
        }
    }

    public class FieldTaskStartingInfo
    {
        public long taskCode;
        public int prizeGroupCode;
        public OwnedCommodity[] spentCommodities;
        public System.DateTime expiredAt;
        public AdditionalCondition additionalCondition;
    }
}
