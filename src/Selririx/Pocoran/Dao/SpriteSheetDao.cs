/*
 * Fetches a sprite sheet through the base Download and, once it is parsed, starts the sheet's own
 * image download before handing the sheet to the caller.
 */
using System;

using Selririx.Pocoran.Model;

namespace Selririx.Pocoran
{
    namespace Dao
    {
        /// <summary>
        /// Spritesheetの取得に使用するDao
        /// </summary>
        public class SpriteSheetDao : DaoBase<SpriteSheet>
        {
            /// <summary>
            /// SpriteSheet取得 (画像のダウンロードとキャッシュ化も実行する)
            /// </summary>
            /// <param name="userId">userId</param>
            /// <param name="territoryId">territoryId</param>
            /// <param name="onNext">successHandler</param>
            /// <param name="onError">failHandler</param>
            /// <param name="onComplete">completeHandler</param>
            public void RequestTerritory(long userId, long territoryId, Action<SpriteSheet> onNext, Action<Exception> onError, Action onComplete)
            {
                // The sheet's Download starts before onNext runs, so onNext fires right after the
                // image download begins, not after it ends. onComplete and onError for the images
                // come from the sheet. onError is given to both downloads, and onNext is
                // null-checked.
                Download((SpriteSheet spriteSheet) => {

                   spriteSheet. Download(onComplete, onError); 
                    if(onNext != null) onNext(spriteSheet);}, onError);
            }
        }
    }
}
