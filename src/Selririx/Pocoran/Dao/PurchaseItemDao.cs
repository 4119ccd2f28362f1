/*
 * Sends a gem purchase request to the payment server instead of the regular API base. It passes
 * the caller's post data and returns a DiamondPopupModel through the callback.
 */
using System.Collections.Generic;

using Selririx.Pocoran.Common;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Models;
using UnityEngine;


using System;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Util;

using Selririx.Framework;
using Selririx.Pocoran.Managers;
using JsonFx.Json;


namespace Selririx.Pocoran
{
    namespace Dao
    {
        /// <summary>
        /// 宝石の購入の通信
        /// </summary>
        public class PurchaseItemDao : DaoBase<DiamondPopupModel>
        {
            protected override string ApiEndpointUrl
            {
                get
                {
                    return "/api/items";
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
            public void Request(Dictionary<string, string> postData, Action<DiamondPopupModel> onNext, Action<Exception> onError)
            {
                // GlobalSettings.PaymentUrl takes the place of the API base used by most DAOs
                // here, so the path is relative to the payment host.
                var url = GlobalSettings.PaymentUrl + ApiEndpointUrl;
                
                // Writes the full URL to the Unity log on every request.
                Debug.Log("url :" + url);

				// postData goes to Download unchanged, and the completion and final arguments are
				// passed as null.
				Download(url, postData,
						 onNext,
						 onError, null, null);
            }

            public override bool ReqireAuthorization
            {
                get { return true; }
            }
        }
    }
}
