/*
 * Sends one owned item with a message to another user as an authorized POST. It turns off the
 * retry popup, so callers handle failures through onError.
 */
using System;
using System.Collections.Generic;

using Selririx.Pocoran.Model.Gift.Response;

namespace Selririx.Pocoran.Dao
{
    /// <summary>
    /// 友だちへの贈り物. 持っているアイテム1つとメッセージを送る
    /// </summary>
    public class SendGiftDao : DaoBase<SendGiftResponse>
    {
        protected override string ApiEndpointUrl
        {
            get { return "/api/users/@me/gift"; }
        }

        protected override bool IsGetMethod
        {
            get { return false; }
        }

        /// <summary>
        /// Failures are not retried through a popup. They go only to onError.
        /// </summary>
        protected override bool IsShowRetryPopup
        {
            get { return false; }
        }

        public override bool ReqireAuthorization { get { return true; } }

        public void Execute(long sendToUserId, long ownedIdentifiedItemId, string message, Action<SendGiftResponse> onNext, Action<Exception> onError)
        {
            var postData = new Dictionary<string, string>();
            postData["userAccountId"] = sendToUserId.ToString();
            postData["ownedIdentifiedItemId"] = ownedIdentifiedItemId.ToString();
            // A null message is sent as an empty string, so the form field is always present.
            postData["message"] = message ?? string.Empty;
            Download(postData, onNext, onError);
        }
    }
}
