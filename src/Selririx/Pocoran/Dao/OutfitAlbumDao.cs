/*
 * Fetches the outfit album list for the signed-in user or for another user. Execute picks the
 * endpoint path and stores it in a field that ApiEndpointUrl returns. It then passes the API base
 * plus that path to the base Download with the callbacks.
 */
using System;
using System.Collections.Generic;

using Selririx.Pocoran.Common;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran
{
    namespace Dao
    {
        /// <summary>
        /// 服飾図鑑に関するAPI
        /// </summary>
        public class OutfitAlbumDao : DaoBase<Pocoran.Model.OutfitAlbumResponse[]>
        {

            // ホストユーザ用図鑑一覧APIエンドポイント
            private const string HOST_USER_ENDPOINT = "/api/users/@me/outfit-album";

            // 他ユーザ用図鑑一覧APIエンドポイント
            private const string OTHER_USER_ENDPOINT = "/api/users/@me/outfit-album/others/{0}";

            /// <summary>
            /// Null until Execute runs; after that, ApiEndpointUrl returns whatever path the last
            /// Execute stored.
            /// </summary>
            private string endpointPath;

            protected override string ApiEndpointUrl
            {
                get
                {
                    return this.endpointPath;
                }
            }

            protected override bool IsGetMethod
            {
                get
                {
                    return true;
                }
            }

            public override bool ReqireAuthorization
            {
                get
                {
                    return true;
                }
            }

            public void Execute(long userAccountId, Action<Pocoran.Model.OutfitAlbumResponse[]> onNext, Action<Exception> onError, Action onComplete = null)
            {
                // An id equal to the stored own id selects the @me path. Any other id, such as
                // 123, gives /api/users/@me/outfit-album/others/123.
                if(userAccountId == UserSettings.GetId())
                {
                    this.endpointPath = HOST_USER_ENDPOINT;
                }
                else
                {
                    this.endpointPath = string.Format(OTHER_USER_ENDPOINT, userAccountId);
                }
                // An empty parameter dictionary is passed, onComplete may be null by default, and
                // the final argument is null.
                base.Download(GlobalSettings.ApiEndPointUrl + this.ApiEndpointUrl, new Dictionary<string, string>(), onNext, onError, onComplete, null);
            }
        }
    }
}
