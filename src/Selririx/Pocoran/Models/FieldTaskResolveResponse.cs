/*
 * Result of resolving a field task. It holds a status string with success and not_yet_ready
 * checks, and a body listing the field object instance, status gain, prize group, spent, obtained
 * and total commodities, items, event points and callback path. GetTaskResult narrows the body
 * into a FieldTaskResult for code that takes that shape.
 */
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Models
{
    /// <summary>
    /// タスク選択や開始させたときの結果
    /// </summary>
    public class FieldTaskResolveResponse
    {
        /// <summary>
        /// 参加結果だけからは失敗パターンがわからないので、最後発行したcancellationTokenをもとにAPIで取る
        /// </summary>
        public string status; // success | not_yet_ready
        public FieldTaskResolveResult body;

        // 参加成功
        public bool IsStartingSuccess
        {
            get
            {
                // The comparison is exact; a null or unknown status leaves both checks false.
                return status == "success";
            }
        }

        public bool IsNotYetReadyForRecast
        {
            get
            {
                return status == "not_yet_ready";
            }
        }

    }

    public class FieldTaskResolveResult
    {
        public FieldObjectInstance fieldObjectInstance;
        public int prizeGroupCode;
        public StatusGain statusGain;
        public OwnedCommodity[] spentCommodities;
        public OwnedCommodity[] obtainedCommodities;
        public OwnedIdentifiedItem[] obtainedIdentifiedItems;
        public OwnedMessageItem[] obtainedMessageItems;
        public OwnedCommodity[] ownedCommoditiesTotal;
        public int obtainedEventPoint;
        public string callbackURLPath;

        /// <summary>
        /// Copies references, not contents, so arrays and objects are shared with this result.
        /// prizeGroupCode, spentCommodities and ownedCommoditiesTotal have no counterpart in
        /// FieldTaskResult and are left out.
        /// </summary>
        public FieldTaskResult GetTaskResult()
        {
            FieldTaskResult taskResult = new FieldTaskResult();
            taskResult.fieldObjectInstance = this.fieldObjectInstance;
            taskResult.statusGain = this.statusGain;
            taskResult.obtainedCommodities = this.obtainedCommodities;
            taskResult.obtainedIdentifiedItems = this.obtainedIdentifiedItems;
            taskResult.obtainedMessageItems = this.obtainedMessageItems;
            taskResult.obtainedEventPoint = this.obtainedEventPoint;
            taskResult.callbackURLPath = this.callbackURLPath;
            return taskResult;
        }
    }
}
