using System;

namespace Selririx.Pocoran.Model
{
    /// <summary>
    /// 投票アイテム
    /// </summary>
    [Serializable]
    public class VoteEntry
    {
        /// <summary>
        /// 投稿ID
        /// </summary>
        public long contestEntryId;

        /// <summary>
        /// ユーザーID
        /// </summary>
        public long userAccountId;
		
        /// <summary>
        /// ユーザー名
        /// </summary>
        public string nickname;
		
        /// <summary>
        /// 画像のタイトル
        /// </summary>
        public string title;
		
        /// <summary>
        /// 画像のURL
        /// </summary>
        public string url;
    }
}
