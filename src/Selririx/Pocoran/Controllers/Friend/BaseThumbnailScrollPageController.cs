/*
 * Shared parts of the paged thumbnail lists: a TextureCache component capped at MAX_TEX_CACHE
 * images, and a pageSession object. Subclasses create a new pageSession for each load, and Clear
 * destroys it before asking the subclass to drop its list.
 */
namespace Selririx.Pocoran.Controllers.Friend
{
    using Selririx.Pocoran.Utils;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// サムネイルを読み込みながら並べるページ(友だち一覧・ユーザーさがす)の共通部分. 読み込みのセッションとサムネイル画像のキャッシュ
    /// </summary>
    public abstract class BaseThumbnailScrollPageController : TabSwitchContentsController
    {
        // キャッシュできる最大数
        private const int MAX_TEX_CACHE = 12;

        public RectTransform main;
        public RectTransform messageField;
        public ScrollRect scroll;
        public Text message;
        public float thumbnailHeight = 200f;

        protected GameObject pageSession;
        protected TextureCache texCache;

        /// <summary>読み込み中の一覧を捨てる</summary>
        protected abstract void ClearList();

        protected void PrepareTexCache()
        {
            // The cache is added only once, so repeated opens reuse it.
            if (this.texCache == null)
            {
                this.texCache = gameObject.AddComponent<TextureCache>();
                this.texCache.SetMaxCacheCount(MAX_TEX_CACHE);
            }
        }

        protected void Clear(bool isClearCache)
        {
            if (this.pageSession != null)
            {
                Destroy(this.pageSession);
                this.pageSession = null;
            }
            this.ClearList();
            // Reloads pass false to keep cached thumbnails; Close passes true, and so does Open on
            // the friend list.
            if (isClearCache && this.texCache != null)
            {
                this.texCache.ClearAll();
            }
            this.scroll.verticalNormalizedPosition = 1.0f;
        }
    }
}
