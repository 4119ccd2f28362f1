/*
 * Fetches today's remaining gain limits, with authorization required. Request only passes a
 * success callback.
 */
using System;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Dao
{
	/// <summary>
	/// 今日あいさつ・水まきで得られる残り(上限と獲得数)
	/// </summary>
	public class ResourceGainStatusDao : DaoBase<ResourceGainStatusResponse>
	{
		protected override string ApiEndpointUrl
		{
			get { return "/api/users/@me/resource-gain"; }
		}

		public override bool ReqireAuthorization { get { return true; } }

		public void Request(Action<ResourceGainStatusResponse> onNext)
		{
			Download(onNext);
		}
	}
}
