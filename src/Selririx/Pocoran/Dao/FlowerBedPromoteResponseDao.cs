/*
 * Promotes blooming for one flower bed by posting an empty authorized form to a path that embeds
 * the owned item id. The response is executed before the caller is notified.
 */
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Model;
using System;
using System.Collections.Generic;

namespace Selririx.Pocoran.Dao
{
	public class FlowerBedPromoteResponseDao : DaoBase<FlowerBedPromoteResponse>
	{
		protected override string ApiEndpointUrl
		{
			get
			{
				return "/api/users/@me/flowerbeds/{0}/promote-bloom";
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

		public void RequestPromote(long ownedIdentifiedItemId, Action<FlowerBedPromoteResponse> onNext, Action<Exception> onError)
		{
			// The endpoint holds a {0} placeholder; for example, id 9 gives the base URL plus
			// /api/users/@me/flowerbeds/9/promote-bloom.
			string url = GlobalSettings.ApiEndPointUrl + string.Format(this.ApiEndpointUrl, ownedIdentifiedItemId);
			Dictionary<string, string> parameters = new Dictionary<string, string>();
			Action<FlowerBedPromoteResponse> onNext2 = delegate(FlowerBedPromoteResponse a)
			{
				// Execute runs first so that whatever it does is complete before onNext sees the
				// response; a null onNext is skipped.
				a.Execute();
				if (onNext != null)
				{
					onNext(a);
				}
			};
			this.Download(url, parameters, onNext2, onError, null, null);
		}
	}
}
