/*
 * Fetches the list of joined fields (bulletin boards) as an array through an authorised GET on a
 * fixed endpoint.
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

        /// <summary>
        /// 参加掲示板リストAPI
        /// </summary>
        public class FieldJoinedListDao : DaoBase<FieldJoinedList[]>
        {
            protected override string ApiEndpointUrl
            {
                get
                {
                    return "/api/users/@me/field/joined/list";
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
            /// Delegates to the base Download with only a success callback, so a caller of this
            /// overload gets no error callback of its own.
            /// </summary>
            public void Download(Action<FieldJoinedList[]> onNext)
            {
                base.Download(onNext);
            }
        }
    }
}
