/*
 * Prepares a vote for one contest round with an authorized POST and an empty form, and returns a
 * VotePrepareResponse.
 */
using Selririx.Pocoran.Model;
using System;
using System.Collections.Generic;

namespace Selririx.Pocoran.Dao
{
	/// <summary>
	/// 投票の準備. 投票券を1枚使い、投票先の候補を受け取る (使わずに確かめるのは VoteCheckPrepareDao)
	/// </summary>
	public class VotePrepareDao : DaoBase<VotePrepareResponse>
	{
		private long contestRoundId;

		protected override string ApiEndpointUrl
		{
			get { return string.Format("/api/users/@me/vote/prepare/{0}", this.contestRoundId); }
		}

		public override bool ReqireAuthorization
		{
			get { return true; }
		}

		protected override bool IsGetMethod
		{
			get { return false; }
		}

		public void Request(long contestRoundId, Action<VotePrepareResponse> onNext, Action<Exception> onError)
		{
			// The round id must be stored before Download, because ApiEndpointUrl reads it to
			// build "/api/users/@me/vote/prepare/{id}".
			this.contestRoundId = contestRoundId;
			base.Download(new Dictionary<string, string>(), onNext, onError);
		}
	}
}
