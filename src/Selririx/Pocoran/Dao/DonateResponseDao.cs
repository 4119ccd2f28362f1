/*
 * Donates an item to another account. The account id is formatted into the friends donate path,
 * and the item id is posted as an authorized form field.
 */
using Selririx.Pocoran.Model;
using System;

namespace Selririx.Pocoran.Dao
{
	public class DonateResponseDao : DaoBase<DonateResponse>
	{
		protected override string ApiEndpointUrl
		{
			get
			{
				return "/api/users/@me/friends/{0}/donate";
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

		public void RequestDonate(long donateAccountId, long itemId, Action<DonateResponse> onNext, Action<Exception> onError)
		{
			// The endpoint is a {0} template, so the full URL is built here; for example, account
			// 42 gives the base URL plus /api/users/@me/friends/42/donate.
			string url = Selririx.Pocoran.Common.GlobalSettings.ApiEndPointUrl + string.Format(this.ApiEndpointUrl, donateAccountId);
			// Null-checks onNext so that callers may pass none.
			Action<DonateResponse> onNext2 = delegate(DonateResponse a)
			{
				if (onNext != null)
				{
					onNext(a);
				}
			};
			System.Collections.Generic.Dictionary<string, string> dictionary = new System.Collections.Generic.Dictionary<string, string>();
			dictionary["itemId"] = itemId.ToString();
			this.Download(url, dictionary, onNext2, onError, null, null);
		}
	}
}
