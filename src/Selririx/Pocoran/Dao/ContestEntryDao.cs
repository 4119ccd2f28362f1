/*
 * Enters an outfit album into a contest round. The round id goes into the path, the album id into
 * the form, and IsShowRetryPopup is turned off.
 */
using Selririx.Pocoran.Model;
using System;
using System.Collections.Generic;

namespace Selririx.Pocoran.Dao
{
	public class ContestEntryDao : DaoBase<ContestEntryResponse>
	{
		private long contestRoundId;

		protected override string ApiEndpointUrl
		{
			get
			{
				return string.Format("/api/users/@me/contest/{0}/entry", this.contestRoundId);
			}
		}

		public override bool ReqireAuthorization
		{
			get
			{
				return true;
			}
		}

		protected override bool IsGetMethod
		{
			get
			{
				return false;
			}
		}

		protected override bool IsShowRetryPopup
		{
			get
			{
				return false;
			}
		}

		public void Execute(long contestRoundId, long outfitAlbumId, Action<ContestEntryResponse> onNext, Action<Exception> onError)
		{
			// Must be set before Download because ApiEndpointUrl reads it; a reused instance keeps
			// the last round id.
			this.contestRoundId = contestRoundId;
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			// The album id is sent as plain decimal text, e.g. 1024 becomes "1024".
			dictionary["outfitAlbumId"] = outfitAlbumId.ToString();
			base.Download(dictionary, onNext, onError);
		}
	}
}
