/*
 * Posts the deletion of one outfit album entry. Execute writes the formatted path into
 * endpointPath, which ApiEndpointUrl returns, prefixes it with the API base URL and posts an empty
 * form.
 */
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Model;
using System;
using System.Collections.Generic;

namespace Selririx.Pocoran.Dao
{
    public class OutfitAlbumDeleteDao : DaoBase<OutfitAlbumLockResponse>
    {
        private const string ENDPOINT_FORMAT = "/api/users/@me/outfit-album/{0}/delete";

        /// <summary>
        /// This field is null until the first Execute call, and it is overwritten by each later
        /// call.
        /// </summary>
        private string endpointPath;

        protected override string ApiEndpointUrl
        {
            get
            {
                return endpointPath;
            }
        }

        protected override bool IsGetMethod
        {
            get
            {
                return false;
            }
        }

        public override bool ReqireAuthorization
        {
            get
            {
                return true;
            }
        }

        public void Execute(long outfitAlbumId, Action<OutfitAlbumLockResponse> onNext, Action<Exception> onError, Action onComplete)
        {
            // For example, id 42 gives "/api/users/@me/outfit-album/42/delete".
            endpointPath = string.Format(ENDPOINT_FORMAT, outfitAlbumId);

            Download(GlobalSettings.ApiEndPointUrl + ApiEndpointUrl, new Dictionary<string, string>(), onNext, onError, onComplete);
        }
    }
}
