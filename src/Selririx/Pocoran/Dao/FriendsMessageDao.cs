/*
 * Declares the authorised friend-message endpoint for DaoBase with the retry popup off; it adds no
 * request methods, so callers use the base download API and get a FriendsMessage result.
 */
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using UnityEngine;

namespace Selririx.Pocoran
{
	namespace Dao
	{
		/// <summary>
		/// フレンドメッセージのDAO
		/// </summary>
		public class FriendsMessageDao : DaoBase<FriendsMessage>
		{
			protected override string ApiEndpointUrl
			{
				get
				{
					return "/api/users/@me/messages";
				}
			}

            protected override bool IsShowRetryPopup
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
		}
	}
}
