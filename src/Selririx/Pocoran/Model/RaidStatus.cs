namespace Selririx.Pocoran.Model
{
    /// <summary>
    /// レイドのステータス
    /// exists
    /// disappeared
    /// achieved
    /// </summary>
    public class RaidStatus
    {
        /// <summary>
        /// 表示状態
        /// </summary>
        public const string Exists = "exists";

        /// <summary>
        /// 表示なし状態
        /// </summary>
        public const string Disappeared = "disappeared";

        /// <summary>
        /// 終了状態
        /// </summary>
        public const string Achieved = "achieved";
    }
}
