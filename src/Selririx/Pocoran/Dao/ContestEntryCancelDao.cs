/*
 * Cancels the player's entry in a contest round by posting an empty authorized form to a path that
 * embeds the round id.
 */
using Selririx.Pocoran.Model;
using System;
using System.Collections.Generic;

namespace Selririx.Pocoran.Dao
{
	public class ContestEntryCancelDao : DaoBase<ContestEntryCancelResponse>
	{
		private long contestRoundId;

		protected override string ApiEndpointUrl
		{
			get
			{
				return string.Format("/api/users/@me/contest/{0}/entry-cancel", this.contestRoundId);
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

		public void Execute(long contestRoundId, Action<ContestEntryCancelResponse> onNext, Action<Exception> onError)
		{
			// Set before Download because ApiEndpointUrl formats the path from this field; a
			// reused instance keeps the last id.
			this.contestRoundId = contestRoundId;
			Dictionary<string, string> parameters = new Dictionary<string, string>();
			base.Download(parameters, onNext, onError);
		}
	}
}
