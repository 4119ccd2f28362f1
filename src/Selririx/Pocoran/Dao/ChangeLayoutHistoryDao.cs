/*
 * Fetches the user's layout change history as an array through an authorised GET on a fixed
 * endpoint, and adds a Download overload that takes only a success callback.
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

        public class ChangeLayoutHistoryDao : DaoBase<ChangeLayoutHistory[]>
        {
            protected override string ApiEndpointUrl
            {
                get
                {
                    return "/api/users/@me/layout/history";
                }
            }
	        protected override bool IsGetMethod
	        {
		        get
		        {
		            return true;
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
            /// Hands the base Download only the success callback; no error callback is given, so
            /// failures are left to however the base handles that case.
            /// </summary>
            public void Download(Action<ChangeLayoutHistory[]> onNext)
            {
                base.Download(onNext);
            }
        }
    }
}
