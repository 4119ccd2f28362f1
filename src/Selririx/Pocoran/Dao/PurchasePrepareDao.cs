/*
 * Posts caller-built form fields to the payment server's prepare endpoint. This class adds nothing
 * to the body, so the caller alone decides which fields the server receives.
 */
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Model;
using System;
using System.Collections.Generic;

namespace Selririx.Pocoran.Dao
{
    public class PurchasePrepareDao : DaoBase<PurchasePrepareResponse>
    {
        protected override string ApiEndpointUrl
        {
            get
            {
                return string.Format("/api/purchase/prepare");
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

        public void PrepareRequest(Dictionary<string, string> postData, Action<PurchasePrepareResponse> onNext, Action<Exception> onError)
        {
            // The URL is rooted at PaymentUrl, not at the API base. postData is passed through
            // as-is.
            var url = GlobalSettings.PaymentUrl + ApiEndpointUrl;
            Download(url, postData, onNext, onError);
        }
    }
}
