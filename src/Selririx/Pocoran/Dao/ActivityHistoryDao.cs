/*
 * Requests one page of the user's activity history, optionally narrowed by a filter kind and a
 * keyword. It sends these as parameters in an authorized non-GET call to the same path that
 * ActivityDao reads with GET, and the response arrives as an ActivityHistoryResponse.
 */
using System.Collections.Generic;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Utils;
using System;

namespace Selririx.Pocoran.Dao
{
    public class ActivityHistoryDao : DaoBase<ActivityHistoryResponse>
    {
        /// <summary>
        /// FILTER_NONE is null, so passing null as filter leaves the filter parameter out.
        /// </summary>
        public const string FILTER_NONE = null;
        public const string FILTER_DONATION = "donation";
        public const string FILTER_GIFT = "gift";

        override protected string ApiEndpointUrl
        {
            get { return "/api/users/@me/activities"; }
        }

        override protected bool IsGetMethod
        {
            get { return false; }
        }

        override public bool ReqireAuthorization
        {
            get
            {
                return true;
            }
        }
        public void GetActivityHistories(int page, string keyword, string filter, Action<ActivityHistoryResponse> onNext, Action<Exception> onError, Action onComplete = null)
        {
            var param = new Dictionary<string,string>();
            if (filter != FILTER_NONE)
            {
                param.Add("filter", filter);
            }
            // A null or empty keyword is omitted, but page is always sent; for example page 2,
            // keyword "" and filter "gift" produce {filter: gift, page: 2}.
            if (!string.IsNullOrEmpty(keyword))
            {
                param.Add("keyword", keyword);
            }
            param.Add("page", page.ToString());
            // Passes null for term, so there is no wait condition before completion.
            Download(GetUrl(), param, onNext, onError, onComplete, null);
        }
    }
}
