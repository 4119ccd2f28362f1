/*
 * Cancels an item's evolution by posting an empty authorized form to a path that embeds the owned
 * item id. The blank response goes straight to the caller.
 */
using Selririx.Pocoran.Model;
using System;

namespace Selririx.Pocoran.Dao
{
	public class EvolutionCancelResponseDao : DaoBase<BlankResponse>
	{
		protected override string ApiEndpointUrl
		{
			get
			{
				return "/api/users/@me/items/{0}/cancel";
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

		public void RequestCancel(long ownedIdentifiedItemId, Action<BlankResponse> onNext, Action<Exception> onError)
		{
			// The endpoint holds a {0} placeholder, so the full URL is formatted here; for
			// example, id 7 gives the base URL plus /api/users/@me/items/7/cancel.
			string url = Selririx.Pocoran.Common.GlobalSettings.ApiEndPointUrl + string.Format(this.ApiEndpointUrl, ownedIdentifiedItemId);
			System.Collections.Generic.Dictionary<string, string> parameters = new System.Collections.Generic.Dictionary<string, string>();
			this.Download(url, parameters, onNext, onError, null, null);
		}
	}
}
