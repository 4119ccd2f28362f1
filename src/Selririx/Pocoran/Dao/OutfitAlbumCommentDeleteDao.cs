/*
 * Deletes one comment by POSTing to its delete endpoint with authorization and no parameters; the
 * empty response body is discarded and onNext takes no arguments.
 */
using System;
using System.Collections.Generic;

using Selririx.Pocoran.Common;
using Selririx.Pocoran.Model;


namespace Selririx.Pocoran.Dao
{
	public class OutfitAlbumCommentDeleteDao : DaoBase<BlankResponse>
	{
		// つぶやきコメント削除
		protected override string ApiEndpointUrl { get { return "/api/users/@me/outfit-album-comment/{0}/delete"; } }

		// POST送信
		protected override bool IsGetMethod { get { return false; } }

		// 認証が必要
		public override bool ReqireAuthorization { get { return true; } }

		public void SendRequest
		(
			long outfitAlbumCommentId,
			Action onNext = null,
			Action<Exception> onError = null
		)
		{
			// The comment id, not an album id, fills the path, so comment 7 yields
			// "…/outfit-album-comment/7/delete".
			var endPoint = GlobalSettings.ApiEndPointUrl + string.Format(ApiEndpointUrl, outfitAlbumCommentId);
			Download
			(
				endPoint,
				new Dictionary<string, string>(),
				_ =>
				{
					if (onNext != null)
					{
						onNext();
					}
				},
				onError
			);
		}
	}
}
