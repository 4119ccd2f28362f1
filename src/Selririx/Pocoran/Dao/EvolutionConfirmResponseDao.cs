/*
 * Confirms an item's evolution by posting an empty authorized form to that item's confirm path.
 * The typed response and any error pass directly to the caller's callbacks.
 */
using Selririx.Pocoran.Model;
using System;

namespace Selririx.Pocoran.Dao
{
	public class EvolutionConfirmResponseDao : DaoBase<ItemEvolutionConfirmResponse>
	{
		protected override string ApiEndpointUrl
		{
			get
			{
				return "/api/users/@me/items/{0}/confirm-evolution";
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

		public void RequestConfirm(long ownedIdentifiedItemId, Action<ItemEvolutionConfirmResponse> onNext, Action<Exception> onError)
		{
			// The endpoint holds a {0} placeholder, so the full URL is built here; for example, id
			// 7 gives the base URL plus /api/users/@me/items/7/confirm-evolution.
			string url = Selririx.Pocoran.Common.GlobalSettings.ApiEndPointUrl + string.Format(this.ApiEndpointUrl, ownedIdentifiedItemId);
			System.Collections.Generic.Dictionary<string, string> parameters = new System.Collections.Generic.Dictionary<string, string>();
			this.Download(url, parameters, onNext, onError, null, null);
		}
	}
}
