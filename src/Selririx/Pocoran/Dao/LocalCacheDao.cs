/*
 * Downloads any cached resource by its full URL and returns the parsed result as a plain object.
 * Whether the request is authorised is held in a field that callers can set.
 */
using System;
using System.Collections.Generic;

using Selririx.Pocoran.Common;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran
{
    namespace Dao
    {
        /// <summary>
        /// ローカルキャッシュの取得に使用するDao
        /// </summary>
        public class LocalCacheDao : DaoBase<object>
        {
            /// <summary>
            /// Set once per instance from UserSettings.IsDummy(): requests are authorised unless
            /// dummy mode is on. Callers can override it through the property setter before calling
            /// Request.
            /// </summary>
            private bool requireAuth = ! UserSettings.IsDummy();

            public override bool ReqireAuthorization
            {
                get
                {
                    return requireAuth;
                }
                set
                {
                    this.requireAuth = value;
                }
            }

            public void Request(string url, Action<object> onSuccess, Action<Exception> onError, Action onComplete, Func<bool> waitComplete)
            {
                // The URL goes in as given, with an empty parameter dictionary, and all four
                // callbacks are passed through.
                base.Download(url, new Dictionary<string, string>() , onSuccess, onError , onComplete, waitComplete);
            }
        }
    }
}
