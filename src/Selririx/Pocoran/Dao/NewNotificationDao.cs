/*
 * Fetches new-notification data from the v2 authorised endpoint, either through DaoBase callbacks
 * or as an observable, with the retry popup off.
 */
using System;
using Selririx.Pocoran.Model;
using UnityEngine;

using Selririx.Framework;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Util;
using UniRx;

using System.Linq;
using Selririx.Pocoran.Managers;
using JsonFx.Json;
using UniLinq;

namespace Selririx.Pocoran
{
    namespace Dao
    {
        public class NewNotificationDao : DaoBase<NewNotificationResponse>
        {
            private bool showRetryPopup;

            protected override string ApiEndpointUrl
            {
				get
				{
					return "/api/v2/users/@me/new-notification";
				}
            }

			public override bool ReqireAuthorization
			{
				get
				{
					return true;
				}
			}

            protected override bool IsShowRetryPopup
            {
                get
                {
                    return false;
                }
            }

            public void Request(Action<NewNotificationResponse> onNext, Action<Exception> onError)
            {
                // Forwards both callbacks unchanged to the base Download.
                Download(onNext, onError);
            }

            public IObservable<NewNotificationResponse> RequestAsObservable()
            {
                // Bypasses DaoBase's download, parses the envelope with JsonFx and returns its
                // entry; unlike the browse-status DAO, this path has no Retry.
                return ApiUtil.GetWWW(GetUrl(), ReqireAuthorization).Select(www => JsonReader.Deserialize<Envelope<NewNotificationResponse>>(www.text).entry);
            }
        }
    }
}
