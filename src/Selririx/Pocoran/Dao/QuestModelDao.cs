/*
 * Downloads the signed-in user's quest list as an array, with authorization required.
 */
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Dao
{
	/// <summary>
	/// ユーザーのクエスト一覧
	/// </summary>
	public class QuestModelDao : DaoBase<QuestModel[]>
	{
		protected override string ApiEndpointUrl
		{
			get { return "/api/users/@me/quest"; }
		}

		public override bool ReqireAuthorization { get { return true; } }
	}
}
