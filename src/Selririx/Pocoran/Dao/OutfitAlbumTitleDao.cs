/*
 * Posts a new title for one outfit album entry to a fixed endpoint. The album id and the title are
 * packed into a single JSON object under the form field "info".
 */
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Model;
using JsonFx.Json;
using System;
using System.Collections.Generic;

namespace Selririx.Pocoran.Dao
{
    public class OutfitAlbumTitleDao : DaoBase<OutfitAlbumTitleResponse>
    {
        protected override string ApiEndpointUrl
        {
            get
            {
                return "/api/users/@me/outfit-album/info";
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

        public void Execute(long outfitAlbumId, string title, Action<OutfitAlbumTitleResponse> onNext, Action<Exception> onError, Action onComplete)
        {
            // For example, id 42 and title "Summer" serialize to a JSON object with outfitAlbumId
            // 42 and title "Summer", sent as the value of "info".
            var info = new Dictionary<string, object>();
            info["outfitAlbumId"] = outfitAlbumId;
            info["title"] = title;

            var postData = new Dictionary<string, string>();
            postData["info"] = JsonWriter.Serialize(info);

            Download(GlobalSettings.ApiEndPointUrl + ApiEndpointUrl, postData, onNext, onError, onComplete);
        }
    }
}
