/*
 * Sends an authorized complaint notification about one friend, posting the friend id as the only
 * form field.
 */
using Selririx.Pocoran.Model;
using System;
using System.Collections.Generic;

namespace Selririx.Pocoran.Dao
{
	public class ComplaintNotifyDao : DaoBase<BlankResponse>
	{
		protected override string ApiEndpointUrl
		{
			get
			{
				return "/api/users/@me/complaint/notify";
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

		public void Request(string friendId, Action<BlankResponse> onNext, Action<Exception> onError)
		{
			// Wraps onNext so that a null callback is skipped when the response arrives instead of
			// being invoked.
			Action<BlankResponse> onNext2 = delegate(BlankResponse a)
			{
				if (onNext != null)
				{
					onNext(a);
				}
			};
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			dictionary["friendId"] = friendId;
			// No onComplete or termination check is passed, so only success and error reach the
			// caller.
			this.Download(dictionary, onNext2, onError, null, null);
		}
	}
}
