/*
 * Downloads another user's room layout and settings for one user id and territory id.
 */
using System;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Dao
{
	/// <summary>
	/// 他のユーザーの部屋(配置と設定)
	/// </summary>
	public class UserRoomDao : DaoBase<OtherUserRoomResponse>
	{
		protected override string ApiEndpointUrl
		{
			get { return "/api/users/{0}/rooms/{1}/items"; }
		}

		public override bool ReqireAuthorization { get { return true; } }

		public void Download(long userId, long territoryId, Action<OtherUserRoomResponse> onNext, Action<Exception> onError)
		{
			// For example, user 5 and territory 2 fill the template as
			// ".../users/5/rooms/2/items".
			Download(string.Format(GetUrl(), userId, territoryId), onNext, onError);
		}
	}
}
