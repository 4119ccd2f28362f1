/*
 * Serializable gains of candy, diamond and experience. Execute hands the whole object to the user
 * data manager. ShowLevelUpAnimation opens a basic popup showing the new level with a single OK
 * button.
 */
using System;
using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Managers;

namespace Selririx.Pocoran.Models
{
	/// <summary>
	/// APIの結果で増えるキャンディ・ダイヤ・経験値
	/// </summary>
	[Serializable]
	public class StatusGain
	{
		public long candy;
		public long diamond;
		public long exp;

		/// <summary>
		/// ユーザーステータスに反映する
		/// </summary>
		public void Execute()
		{
			ApplicationMonoBehaviour<UserDataManager>.Instance.UpdateStatus(this);
		}

		public void ShowLevelUpAnimation(GameLevel level)
		{
			SingletonMonoBehaviour<PopupManager>.Instance.CreateBasicPopup(
				string.Format("レベルが{0}になりました", level.level), null,
				new BasicPopup.ButtonInfo(BasicPopup.ButtonType.OK, null, true));
		}
	}
}
