/*
 * Declares the authorised endpoint that reports friends' new status, parsed as
 * LastModifiedInformation, with the retry popup off. It adds no methods, so callers go through
 * DaoBase's own download API.
 */
using Selririx.Pocoran;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using JsonFx.Json;
using UnityEngine;

namespace Selririx.Pocoran
{
	namespace Dao
	{
		public class LastModifiedInformationDao : DaoBase<LastModifiedInformation>
		{
			protected override string ApiEndpointUrl
			{
				get
				{
					return "/api/users/@me/friends/new-status";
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
		}
	}
}
