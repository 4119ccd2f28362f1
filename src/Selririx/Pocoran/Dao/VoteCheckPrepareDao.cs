/*
 * Prepares a vote check for a contest round by formatting the round id into the URL returned by
 * GetUrl.
 */
using Selririx.Pocoran.Model;
using System;

namespace Selririx.Pocoran.Dao
{
	public class VoteCheckPrepareDao : DaoBase<VotePrepareResponse>
	{
		protected override string ApiEndpointUrl
		{
			get
			{
				return "/api/users/@me/vote/prepare/{0}";
			}
		}

		public override bool ReqireAuthorization
		{
			get
			{
				return true;
			}
		}

		public void Request(long contestRoundId, Action<VotePrepareResponse> onNext, Action<Exception> onError)
		{
			// IsGetMethod is not overridden here, so the HTTP method is whatever the base class
			// uses by default.
			base.Download(string.Format(this.GetUrl(), contestRoundId), onNext, onError);
		}
	}
}
