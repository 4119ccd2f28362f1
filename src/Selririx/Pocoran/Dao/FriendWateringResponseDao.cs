/*
 * Waters a friend's garden by posting an empty authorized form to a path that embeds the target
 * user id. The user activity response goes to the caller.
 */
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Model;
using System;

namespace Selririx.Pocoran.Dao
{
	public class FriendWateringResponseDao : DaoBase<UserActivityResponse>
	{
		protected override string ApiEndpointUrl
		{
			get
			{
				return "/api/users/@me/friends/{0}/water";
			}
		}

		public override bool IsDummy
		{
			get
			{
				return false;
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

		public void RequestWatering(long targetUserId, Action<UserActivityResponse> onNext, Action<Exception> onError)
		{
			// The endpoint holds a {0} placeholder; for example, user 42 gives the base URL plus
			// /api/users/@me/friends/42/water.
			string url = GlobalSettings.ApiEndPointUrl + string.Format(this.ApiEndpointUrl, targetUserId);
			System.Collections.Generic.Dictionary<string, string> parameters = new System.Collections.Generic.Dictionary<string, string>();
			this.Download(url, parameters, onNext, onError, null, null);
		}
	}
}
