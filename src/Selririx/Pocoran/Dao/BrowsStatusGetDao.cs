/*
 * Reads the browser viewing status as a loose string-to-object dictionary, either through
 * DaoBase's callback Download or as an observable. The endpoint requires authorization and turns
 * off the retry popup.
 */
using Selririx.Pocoran.Models;
using UnityEngine;


using System;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Util;
using UniRx;

using System.Linq;
using Selririx.Pocoran.Managers;
using JsonFx.Json;
using UniLinq;
using D = System.Collections.Generic.Dictionary<string, object>;

namespace Selririx.Pocoran
{
	namespace Dao
	{
		/// <summary>
		/// ブラウザ閲覧ステータス取得
		/// </summary>
		public class BrowsStatusGetDao : DaoBase<D>
		{
			protected override string ApiEndpointUrl
			{
				get
				{
					return "/api/users/@me/brows-status";
				}
			}

            protected override bool IsShowRetryPopup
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
			
			/// <summary>
			/// When IsDummy is set, onNext gets an empty dictionary with no network call; in this
			/// class IsDummy is fixed false, so Request downloads.
			/// </summary>
			public void Request(Action<D> onNext, Action<Exception> onError)
			{
				if (IsDummy)
				{
					onNext(new D());
					return;
				}
				Download(onNext, onError);
			}

		    public IObservable<D> RequestAsObservable() {
                // Bypasses DaoBase, subscribes at most three times in all through Retry(3) before
                // the error passes on, and deserialises with JsonFx, returning the envelope's
                // entry.
                return ApiUtil.GetWWW(GetUrl(), ReqireAuthorization).Retry(3).Select(www => JsonReader.Deserialize<Envelope<D>>(www.text).entry);
		    }

		}
	}
}
