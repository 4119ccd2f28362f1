/*
 * An immutable task-completion result: the constructor is the only place that sets both
 * properties, and Value defaults to accomplished when it is not passed. default(FinishTaskStatus)
 * has IsSuccess false and Value null.
 */
namespace Selririx.Pocoran.Model
{

    /// <summary>
    /// 達成を確認するタスクの進捗状態
    /// </summary>
    public struct FinishTaskStatus
    {
        public FinishTaskStatus(bool isSuccess, string value = "accomplished")
        {
            IsSuccess = isSuccess;
            Value = value;
        }

        /// <summary>
        /// 達成したか
        /// </summary>
        public bool IsSuccess { get; private set; }

        /// <summary>
        /// (ユーザアクション＝1,ビデオ視聴＝0)*完了＝“accomplished”
        /// </summary>
        public string Value { get; private set; }
    }
}
