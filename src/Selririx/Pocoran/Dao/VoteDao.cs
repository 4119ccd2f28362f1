/*
 * Sends a contest vote as an authorized POST. The round id goes in the path, and the vote id and
 * the chosen entry ids go in the form.
 */
using Selririx.Pocoran.Model;
using System;
using System.Collections.Generic;

namespace Selririx.Pocoran.Dao
{
	/// <summary>
	/// コンテストの投票. 選んだエントリーを送り、報酬と消費した投票券を受け取る
	/// </summary>
	public class VoteDao : DaoBase<VoteResponse>
	{
		/// <summary>
		/// Request sets this before Download so that ApiEndpointUrl can build the path; the value
		/// stays until the next Request.
		/// </summary>
		private long contestRoundId;

		protected override string ApiEndpointUrl
		{
			get { return string.Format("/api/users/@me/vote/{0}", this.contestRoundId); }
		}

		public override bool ReqireAuthorization
		{
			get { return true; }
		}

		protected override bool IsGetMethod
		{
			get { return false; }
		}

		public void Request(long contestRoundId, long contestVoteId, long[] contestEntryIds, Action<VoteResponse> onNext, Action<Exception> onError)
		{
			this.contestRoundId = contestRoundId;
			var postData = new Dictionary<string, string>();
			postData["contestVoteId"] = contestVoteId.ToString();
			// Entry ids are sent joined by commas, so {3, 7} becomes "3,7"; an empty array gives
			// an empty string.
			postData["contestEntryIds"] = string.Join(",", Array.ConvertAll(contestEntryIds, id => id.ToString()));
			base.Download(postData, onNext, onError);
		}
	}
}
