/*
 * Fetches a page of gift users. Execute builds the query string into a field, and ApiEndpointUrl
 * appends that field after a '?'.
 */
using System;
using System.Collections.Generic;

using Selririx.Pocoran.Model.Gift.Response;

namespace Selririx.Pocoran.Dao
{
    public class GiftUsersDao : DaoBase<GiftUsersResponse>
    {
        /// <summary>
        /// Starts empty, so before Execute runs the endpoint ends in a bare '?'.
        /// </summary>
        private string queryString = string.Empty;
        
        protected override string ApiEndpointUrl
        {
            get
            {
                return "/api/users/@me/gift/users" + "?" + queryString;
            }
        }

        protected override bool IsGetMethod
        {
            get
            {
                return true;
            }
        }

        public override bool ReqireAuthorization { get { return true; } }

        public void Execute(long page, string keyword, string order, System.Action<GiftUsersResponse> onNext, System.Action<System.Exception> onError)
        {
            // Example: page 2, keyword "rose" and order "new" give page=2&keyword=rose&order=new.
            // A null or empty keyword or order is left out, and page is always present.
            queryString = "page=" + page.ToString();
            if (!string.IsNullOrEmpty(keyword))
            {
                // Only the keyword is escaped, with Uri.EscapeUriString; order is added as given.
                queryString += string.Format("&keyword={0}", Uri.EscapeUriString(keyword));
            }

            if (!string.IsNullOrEmpty(order))
            {
                queryString += string.Format("&order={0}", order);
            }
            
            Download(new Dictionary<string, string>(), onNext, onError);
        }
    }
}
