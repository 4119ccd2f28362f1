/*
 * Downloads the island list for the signed-in user, or for another user through DownloadByUserId.
 */
using System;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Dao
{
	/// <summary>
	/// ユーザーの島一覧
	/// </summary>
	public class UserIslandDao : DaoBase<UserIsland[]>
	{
		protected override string ApiEndpointUrl
		{
			get { return "/api/users/@me/islands"; }
		}

		public override bool ReqireAuthorization { get { return true; } }

		public void DownloadByUserId(long userId, Action<UserIsland[]> onNext, Action<Exception> onError)
		{
			// Swaps "@me" in the URL for the other user's id.
			Download(GetUrl().Replace("@me", userId.ToString()), onNext, onError);
		}
	}
}
