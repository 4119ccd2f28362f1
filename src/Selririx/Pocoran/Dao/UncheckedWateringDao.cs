/*
 * Downloads the unchecked waterings list as an array, with authorization required.
 */
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Dao
{
	/// <summary>
	/// まだ確認していない、フレンドからの水やりの一覧を取得する
	/// </summary>
	public class UncheckedWateringDao : DaoBase<Watering[]>
	{
		protected override string ApiEndpointUrl
		{
			get { return "/api/users/@me/waterings/unchecked"; }
		}

		public override bool ReqireAuthorization
		{
			get { return true; }
		}
	}
}
