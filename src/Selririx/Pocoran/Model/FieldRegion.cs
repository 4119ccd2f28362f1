using System.Collections.Generic;

namespace Selririx.Pocoran.Model
{
    /// <summary>
    /// エリア（絵）とアイテム情報
    /// サーバーから返されるのは
    /// たくさんのフィールド情報
    /// </summary>
    public class FieldRegion
    {
        /// <summary>
        /// フィールドID
        /// </summary>
        private long id;

        /// <summary>
        /// フィールド名
        /// </summary>
        public string name;

        /// <summary>
        /// フィールド
        /// </summary>
        public List<Field> field;

        /// <summary>
        /// 背景イメージバンドルキー
        /// </summary>
        public string bundleId;

        /// <summary>
        /// UIのImageに指定するバンドルキー
        /// </summary>
        public string UIBundleKey
        {
            // Built from bundleId rather than an id, e.g. "abc" gives "abc_ui_png"; a null
            // bundleId yields just "_ui_png".
            get { return bundleId + "_ui_png"; }
        }
    }
}
