/*
 * Declares the authorised GET endpoint listing the flower seeds the user owns, parsed as an
 * OwnedFlowerSeed array, with IsDummy fixed false. No request method is added, so callers use
 * DaoBase's download API.
 */
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using UnityEngine;

using Selririx.Pocoran;
using UnityEngine.UI;

namespace Selririx.Pocoran
{
	namespace Dao
	{
		public class OwnedSeedDao : DaoBase<OwnedFlowerSeed[]>
		{
			protected override string ApiEndpointUrl
			{
				get
				{
					return "/api/users/@me/items/seed";
				}
			}

            protected override bool IsGetMethod
            {
                get
                {
                    return true;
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

		}
	}
}
