/*
 * Picks a random user to visit with a GET request, switching to a friends-only path when the
 * patrol menu setting stored in PlayerPrefs is nonzero.
 */
using Selririx.Pocoran.Model;
using UnityEngine;

namespace Selririx.Pocoran.Dao
{
	public class VisitRandomDao : DaoBase<VisitRandom>
	{
		protected override string ApiEndpointUrl
		{
			get
			{
				string path = "/api/users/@me/friends/visit/random";
				// The setting is read each time this property is evaluated, so a change takes
				// effect on the next read; a missing key counts as 0.
				if (PlayerPrefs.GetInt(global::Selririx.Pocoran.Controllers.RoomMenuePatrol.PatrolMenuKey, 0) != 0)
				{
					path = "/api/users/@me/friends/visit/friend/random";
				}
				return path;
			}
		}

		public override bool IsDummy
		{
			get
			{
				return false;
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
	}
}
