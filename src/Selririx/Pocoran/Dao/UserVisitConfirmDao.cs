/*
 * Confirms one visitor with an authorized POST and returns what the visit yields as a
 * UserActivityResponse.
 */
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Model;
using System;
using System.Collections.Generic;

namespace Selririx.Pocoran.Dao
{
    /// <summary>
    /// 部屋に来た訪問者の確認. 訪問の交流結果(もらえるもの)が返る
    /// </summary>
    public class UserVisitConfirmDao : DaoBase<UserActivityResponse>
    {
        protected override string ApiEndpointUrl
        {
            get { return "/api/users/@me/visitors/{0}/confirm"; }
        }

        protected override bool IsGetMethod
        {
            get { return false; }
        }

        public override bool ReqireAuthorization
        {
            get { return true; }
        }

        public void RequestVisitConfirm(long visitorId, Action<UserActivityResponse> onNext, Action<Exception> onError = null)
        {
            // The visitor id fills {0} in the endpoint path, and the global API base URL is put in
            // front here because this Download overload takes a full URL; e.g. id 42 gives base +
            // "/api/users/@me/visitors/42/confirm".
            string url = GlobalSettings.ApiEndPointUrl + string.Format(this.ApiEndpointUrl, visitorId);
            // The form is empty, so the id travels only in the path.
            this.Download(url, new Dictionary<string, string>(), onNext, onError, null, null);
        }
    }
}
