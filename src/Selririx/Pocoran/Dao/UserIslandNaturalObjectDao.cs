/*
 * Downloads natural objects either for all of a given user's islands or for one of the signed-in
 * user's islands. The single-island URL is built from its own template.
 */
using System;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Dao
{
	/// <summary>
	/// 島に生えている自然物
	/// </summary>
	public class UserIslandNaturalObjectDao : DaoBase<UserIslandNaturalObject[]>
	{
		/// <summary>
		/// Used only by DownloadByTerritoryId, because ApiEndpointUrl stays fixed on the "all"
		/// endpoint.
		/// </summary>
		private const string TerritoryEndpointUrl = "/api/users/@me/islands/{0}/natural-objects";

		protected override string ApiEndpointUrl
		{
			get { return "/api/users/@me/islands/all/natural-objects"; }
		}

		public override bool ReqireAuthorization { get { return true; } }

		/// <summary>
		/// 他のユーザーの全ての島の自然物
		/// </summary>
		public void DownloadOtherGarden(long userId, Action<UserIslandNaturalObject[]> onNext, Action<Exception> onError)
		{
			// Replaces "@me" with the user id on the all-islands URL.
			Download(GetUrl().Replace("@me", userId.ToString()), onNext, onError);
		}

		/// <summary>
		/// 自分の島1つの自然物
		/// </summary>
		public void DownloadByTerritoryId(long territoryId, Action<UserIslandNaturalObject[]> onNext, Action<Exception> onError)
		{
			// Prefixes GlobalSettings.ApiEndPointUrl directly instead of using GetUrl. For
			// example, territory 7 fills {0} with "7".
			Download(GlobalSettings.ApiEndPointUrl + string.Format(TerritoryEndpointUrl, territoryId), onNext, onError);
		}
	}
}
