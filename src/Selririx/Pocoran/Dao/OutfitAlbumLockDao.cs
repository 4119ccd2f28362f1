/*
 * Posts a lock or unlock for one outfit album entry. Execute formats the album id and the lock
 * kind into endpointPath, which ApiEndpointUrl returns, then posts an empty form to the API base
 * plus that path.
 */
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Model;
using System;
using System.Collections.Generic;

namespace Selririx.Pocoran.Dao
{
    public class OutfitAlbumLockDao : DaoBase<OutfitAlbumLockResponse>
    {
        private const string ENDPOINT_FORMAT = "/api/users/@me/outfit-album/{0}/lock/{1}";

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

        public void Execute(long outfitAlbumId, LockKind lockKind, Action<OutfitAlbumLockResponse> onNext, Action<Exception> onError, Action onComplete)
        {
            // The enum member's name becomes a path segment, so (42, locked) gives
            // ".../42/lock/locked". Renaming a member changes the URL that is sent.
            endpointPath = string.Format(ENDPOINT_FORMAT, outfitAlbumId, lockKind.ToString());

            Download(GlobalSettings.ApiEndPointUrl + ApiEndpointUrl, new Dictionary<string, string>(), onNext, onError, onComplete);
        }

        /// <summary>
        /// The members are lowercase because their ToString text is sent as-is.
        /// </summary>
        public enum LockKind
        {
            locked,
            unlocked,
        }
    }
}
