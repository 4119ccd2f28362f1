/*
 * Declares the endpoint for the list of payment product ids, parsed as a string array. It needs no
 * authorization, and IsDummy is fixed false.
 */
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using UnityEngine;

namespace Selririx.Pocoran
{
    namespace Dao
    {
        public class PaymentPorductIdDao : DaoBase<string[]>
        {
            protected override string ApiEndpointUrl
            {
                get
                {
                    // The platform name from AssetBundlePlaceInfo is appended, so the path differs
                    // per build platform and is worked out again on each read.
                    return "/api/caches/payment-product-ids/" + AssetBundlePlaceInfo.GetPlatformName();
                }
            }

            /// <summary>
            /// Public because ApiEndpointUrl itself is protected. It returns only the relative
            /// path, without the API base.
            /// </summary>
            public string GetAPiEndPointUrl()
            {
                return ApiEndpointUrl;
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
        }
    }
}
