/*
 * Posts a store receipt to the payment server's confirm endpoint. The URL starts from
 * GlobalSettings.PaymentUrl rather than the API base, and the receipt is the only form field. The
 * parsed response goes to onNext unchanged.
 */
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Model;
using System;
using System.Collections.Generic;

namespace Selririx.Pocoran.Dao
{
    public class PurchaseConfirmDao : DaoBase<PurchaseConfirmResponse>
    {
        protected override string ApiEndpointUrl
        {
            get
            {
                return string.Format("/api/purchase/confirm");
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
                return true;
            }
        }

        public void ConfirmRequest(string receipt, Action<PurchaseConfirmResponse> onNext, Action<Exception> onError)
        {
            // The payment host is separate from GlobalSettings.ApiEndPointUrl, which most other
            // calls here use.
            var url = GlobalSettings.PaymentUrl + ApiEndpointUrl;
            var postData = new Dictionary<string, string>();
            // The receipt string is sent exactly as given, under the key "receipt".
            postData.Add("receipt", receipt);
            Download(url, postData, onNext, onError);
        }
    }
}
