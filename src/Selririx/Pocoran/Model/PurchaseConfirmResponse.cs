/*
 * Applies a confirmed diamond purchase to the local user status and updates the top menu's diamond
 * display if the menu is present. Only the totals reach the status; the gained amounts are only
 * logged.
 */
namespace Selririx.Pocoran.Model {
	using Selririx.Framework;
	using Selririx.Pocoran.Controllers.Common;
	using Selririx.Pocoran.Manager;
	using Selririx.Pocoran.Managers;
	using Selririx.Pocoran.Models;

	using UnityEngine;

	/// <summary>
	/// 購入確認の結果.
	/// </summary>
	public class PurchaseConfirmResponse {
		/// <summary>
		/// 今回獲得したダイヤモンド(有料ダイヤのみ)
		/// </summary>
		public long gainedDiamond;
		/// <summary>
		/// 今回獲得したダイヤモンド(無料ダイヤのみ)
		/// </summary>
		public long gainedFreeDiamond;
		/// <summary>
		/// 合計ダイヤモンド(有料ダイヤのみ)
		/// </summary>
		public long totalDiamond;
		/// <summary>
		/// 合計ダイヤモンド(無料ダイヤのみ)
		/// </summary>
		public long totalFreeDiamond;

		/// <summary>
		/// 処理を実行する
		/// </summary>
		public void Execute () {
			Debug.Log(string.Format("ダイヤモンド 今回購入(有料:{0},無料:{1}), 現在総額(有料:{2},無料:{3})", gainedDiamond, gainedFreeDiamond, totalDiamond, totalFreeDiamond));
			var user = SingletonMonoBehaviour<UserDataManager>.Instance.GetStatus();
			// The balance is overwritten, not added to. For example, 300 paid plus 50 free gives
			// 350, whatever the gained amounts are.
			user.diamond = totalDiamond + totalFreeDiamond;
			// `FirstPurchasedAt` is overwritten with the managed time on every confirmation.
			user.FirstPurchasedAt = SingletonMonoBehaviour<DateTimeManager>.Instance.GetManagedTime();

			// トップメニューが生成済みならば、総保有ダイヤ数の表示を更新する
			if (SingletonMonoBehaviour<Selririx.Pocoran.Controllers.Common.Menu>.IsExistsInstance() && SingletonMonoBehaviour<Selririx.Pocoran.Controllers.Common.Menu>.Instance.topMenu != null)
			{
				// The menu instance and its top menu are both checked first, so `Init` runs only
				// when the display exists.
				SingletonMonoBehaviour<Selririx.Pocoran.Controllers.Common.Menu>.Instance.topMenu.diamond.Init();
			}
		}
	}
}
