/*
 * Starts a visit to another user's room with an authorized POST and returns a VisitResponse.
 */
using System;
using System.Collections.Generic;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Dao
{
	/// <summary>
	/// 他のユーザーの部屋を訪問する
	/// </summary>
	public class VisitResponseDao : DaoBase<VisitResponse>
	{
		protected override string ApiEndpointUrl
		{
			get { return "/api/users/{0}/visits"; }
		}

		protected override bool IsGetMethod { get { return false; } }

		public override bool ReqireAuthorization { get { return true; } }

		public void RequestVisit(long hostUserId, Action<VisitResponse> onNext, Action<Exception> onError)
		{
			// GetUrl gives the endpoint with {0} still in it, and that placeholder is filled with
			// the host user's id; the form is empty.
			Download(string.Format(GetUrl(), hostUserId), new Dictionary<string, string>(), onNext, onError);
		}
	}
}
