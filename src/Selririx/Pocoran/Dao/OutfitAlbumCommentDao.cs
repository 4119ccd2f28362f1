/*
 * Requests one page of comments on an outfit album by POST with authorization and passes the
 * parsed response to onNext.
 */
using System.Collections.Generic;

using Selririx.Pocoran.Common;
using Selririx.Pocoran.Model;
using System;

namespace Selririx.Pocoran.Dao
{
	public class OutfitAlbumCommentDao : DaoBase<OutfitAlbumCommentResponse>
	{
		// つぶやきコメント取得
        protected override string ApiEndpointUrl { get { return "/api/users/@me/outfit-album-comment/{0}"; } }

		// POST送信
		protected override bool IsGetMethod { get { return false; } }

        // 認証が必要
        public override bool ReqireAuthorization { get { return true; } }

        public void GetInfoFromOwnAlbum
		(
			long outfitAlbumId, 
			long lastLoadedCommentId,
			Action<OutfitAlbumCommentResponse> onNext = null, 
			Action<Exception> onError = null
		)
		{
			var endPoint = GlobalSettings.ApiEndPointUrl + string.Format(ApiEndpointUrl, outfitAlbumId);
			var param = new Dictionary<string, string>();
			// Paging cursor: the id of the last comment already loaded is sent as
			// lastOutfitAlbumCommentId; album 42 yields "…/outfit-album-comment/42" appended to
			// the API base URL.
			param.Add("lastOutfitAlbumCommentId", lastLoadedCommentId.ToString());
			Download
			(
				endPoint, 
				param, 
				book =>
				{
					// onNext is optional; with null the response is simply dropped, and errors go
					// to onError.
					if (onNext != null)
					{
						onNext(book);
					}
				},
				onError
			);
		}
	}
}
