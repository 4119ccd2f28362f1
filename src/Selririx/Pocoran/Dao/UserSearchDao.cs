/*
 * Searches other users with an authorized POST that carries the keyword and a page number as
 * string parameters.
 */
using System;
using System.Collections.Generic;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Dao;

namespace Selririx.Pocoran.Dao
{
    public class UserSearchDao : DaoBase<UserSearchResponse>
    {
        protected override string ApiEndpointUrl
        {
            get { return "/api/v2/users/@me/others/search"; }
        }

        protected override bool IsGetMethod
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

        public void Search(int page, string keyword, Action<UserSearchResponse> onNext, Action<Exception> onError)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("keyword", keyword);
            // The page is sent as its decimal string, so 2 becomes "2", and the keyword is added
            // as given.
            param.Add("page", page.ToString());
            // This overload passes no URL, whereas the other DAOs here format one.
            Download(param, onNext, onError);
        }
    }
}
