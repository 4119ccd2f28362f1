/*
 * Asks the server whether a nickname is acceptable, through a non-GET request that needs no
 * authorization.
 */
using System.Collections.Generic;

using Selririx.Pocoran.Common;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran
{
    namespace Dao
    {
        public class NicknameCheckDao : DaoBase<NicknameCheckResponse>
        {
            protected override string ApiEndpointUrl
            {
				get
				{
					return "/api/users/check-nickname";
				}
            }

			protected override bool IsGetMethod
			{
				get
				{
					return false;
				}
			}

			public override bool IsDummy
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
					return false;
				}
			}

            /// <summary>
            /// The nickname is the only entry in the dictionary given to Download, under the key
            /// "nickname". Because IsGetMethod is false it is not placed in the URL here.
            /// </summary>
            public void Request(string nickName, System.Action<NicknameCheckResponse> onNext, System.Action<System.Exception> onError)
            {
                var dictionary = new Dictionary<string, string>();
                dictionary["nickname"] = nickName;
                Download(dictionary, onNext, onError);
            }
        }
    }
}
