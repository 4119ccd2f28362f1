/*
 * Downloads the placed garden items of all islands, for the signed-in user or another user by id.
 */
using System;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Dao
{
	/// <summary>
	/// ユーザーの庭(全ての島)に置いたアイテム
	/// </summary>
	public class UserGardenDao : DaoBase<UserGarden[]>
	{
		protected override string ApiEndpointUrl
		{
			get { return "/api/users/@me/islands/all/items"; }
		}

		public override bool ReqireAuthorization { get { return true; } }

		public void DownloadByUserId(long userId, Action<UserGarden[]> onNext, Action<Exception> onError)
		{
			// Swaps "@me" in the URL for the given id, for example
			// "/api/users/42/islands/all/items".
			Download(GetUrl().Replace("@me", userId.ToString()), onNext, onError);
		}
	}
}
