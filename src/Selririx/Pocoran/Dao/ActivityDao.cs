/*
 * Fetches the user's activity list as an Activity array through an authorized GET on the
 * activities endpoint, then passes the decoded result to the caller through the base request
 * queue.
 */
using System;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Common;

namespace Selririx.Pocoran.Dao
{
    public class ActivityDao : DaoBase<Activity[]>
    {
        override protected string ApiEndpointUrl
        {
            get { return "/api/users/@me/activities"; }
        }

        override protected bool IsGetMethod
        {
            get { return true; }
        }

        override public bool ReqireAuthorization
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Forwards to the base single-callback Download, so the default URL is used and no error,
        /// completion or stop callbacks are set.
        /// </summary>
        public void Download(Action<Activity[]> onNext)
        {
            base.Download(onNext);
        }
    }
}
