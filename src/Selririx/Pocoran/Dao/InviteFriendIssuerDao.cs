/*
 * Fetches friend-invitation issuer entries as an array from an authorised endpoint, and Request
 * forwards both callbacks to the base Download.
 */
using System;
using Selririx.Pocoran.Model;
using UnityEngine;

namespace Selririx.Pocoran
{
	namespace Dao
	{
		public class InviteFriendIssuerDao : DaoBase<InviteFriendIssuer[]>
		{
			protected override string ApiEndpointUrl
			{
				get
				{
					return "/api/users/@me/invite/friend/issuer";
				}
			}
			public override bool ReqireAuthorization
			{
				get
				{
					return true;
				}
			}

            public void Request(Action<InviteFriendIssuer[]> onNext, Action<Exception> onError)
            {
                Download(onNext, onError);
            }

		}
	}
}
