/*
 * Fetches the loading-view models as an array from an endpoint that needs no authorization, with
 * the retry popup off. Request hands both callbacks to the base Download.
 */
using System;

using Selririx.Framework;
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
        public class LoadingViewsDao : DaoBase<LoadingViewModel[]>
        {
            protected override string ApiEndpointUrl
            {
                get
                {
                    // This path has no /users/@me segment, unlike most endpoints here.
                    return "/api/loading-views";
                }
            }


            public override bool ReqireAuthorization
            {
                get
                {
                    return false;
                }
            }

            protected override bool IsShowRetryPopup
            {
                get
                {
                    return false;
                }
            }

            public void Request(Action<LoadingViewModel[]> onNext, Action<Exception> onError)
            {
                Download(onNext, onError);
            }
        }
    }
}
