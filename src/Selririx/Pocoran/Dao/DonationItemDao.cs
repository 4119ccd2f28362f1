/*
 * Fetches the signed-in user's donation items with an authorised GET and passes the parsed array
 * to the caller's callback. IsDummy is fixed false, so Request goes straight to the base Download
 * with both the success and the error callback.
 */
using Selririx.Pocoran.Model;
using UnityEngine;


using System;
using Selririx.Pocoran.Common;

using JsonFx.Json;

namespace Selririx.Pocoran
{
    namespace Dao
    {

        /// <summary>
        /// 寄付アイテムのリスト
        /// </summary>
        public class DonationItemDao : DaoBase<DonationItem[]>
        {
            protected override string ApiEndpointUrl
            {
                get
                {
                    return "/api/users/@me/items/donation";
                }
            }

            protected override bool IsGetMethod
            {
                get
                {
                    return true;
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
                get { return true; }
            }

            public void Request(Action<DonationItem[]> onNext, Action<Exception> onError)
            {
                Download(onNext, onError);
            }
        }
    }
}
