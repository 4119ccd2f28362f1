using System;

namespace Selririx.Pocoran.Model
{
    /// <summary>
    /// 追加フィールド情報クラス
    /// </summary>
    public class AdditionalArea
    {
        /// <summary>
        /// 追加フィールドの鍵
        /// </summary>
        public String areaKey;
        /// <summary>
        /// 追加フィールドのbundleId
        /// </summary>
        public String bundleId;

    }
}
