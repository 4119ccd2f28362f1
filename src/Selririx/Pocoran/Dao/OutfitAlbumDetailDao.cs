/*
 * Fetches the detail of one outfit album group. Execute formats the group id into the endpoint
 * path and keeps it in a field that ApiEndpointUrl returns. It then downloads from the API base
 * plus that path.
 */
using System;
using System.Collections.Generic;

using Selririx.Pocoran.Common;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran
{
    namespace Dao
    {
        /// <summary>
        /// 服飾図鑑詳細に関するAPI
        /// </summary>
        public class OutfitAlbumDetailDao : DaoBase<OutfitAlbumDetialResponse>
        {
            private const string ENDPOINT = "/api/users/@me/outfit-album/{0}/detail";

            /// <summary>
            /// Null until the first Execute; each later call overwrites it.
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

            /**
             * 服飾図鑑詳細取得
             * @param outfitAlbumId 図鑑グループID
             * @param onNext Callback
             * @param onError Callback
             * @param onComplete Callback
             */
            public void Execute(long outfitAlbumId, Action<OutfitAlbumDetialResponse> onNext, Action<Exception> onError, Action onComplete)
            {
                // Example: id 7 gives /api/users/@me/outfit-album/7/detail, which is then appended
                // to GlobalSettings.ApiEndPointUrl.
                this.endpointPath = string.Format(ENDPOINT, outfitAlbumId);
                // All three callbacks are forwarded with an empty parameter dictionary, and the
                // final argument is null.
                base.Download(GlobalSettings.ApiEndPointUrl + this.endpointPath, new Dictionary<string, string>(), onNext, onError, onComplete, null);
            }
        }
    }
}
