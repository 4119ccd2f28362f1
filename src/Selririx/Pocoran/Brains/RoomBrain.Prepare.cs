/*
 * Builds the room in order: grid first, then the user's furniture and the player already in the
 * scene. It then hooks the light and visit buttons so they act only while IsVisitorIdle holds, and
 * last it starts the gacha history check.
 */
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Util;

namespace Selririx.Pocoran.Brains
{
	public partial class RoomBrain
	{
		/// <summary>
		/// 部屋の準備. マス目を作り、家具を並べ、明かり・訪問のボタンを付ける
		/// </summary>
		private void PrepareRoom()
		{
			InitGridField();

			userRoomList = UserDataManager.Instance.GetRoom();
			interiorGroupController.Init(userRoomList, null, IsVisitorIdle);
			// 部屋を歩く自分のプレイヤー(シーンに置かれていた)
			ColomeUtil.GetMyPlayer().Initialize(true);

			if (btnLight != null)
			{
				var roomSettings = UserDataManager.Instance.GetRoomSetting();
				// With no saved room setting the light starts on; otherwise the first entry's
				// IsLightOn is used.
				btnLight.SetSwitchState(roomSettings.Count == 0 || roomSettings[0].IsLightOn);
				btnLight.SetAction(UpdateRoomLightSetting, IsVisitorIdle);
			}

			if (btnPatrol != null)
			{
				btnPatrol.SetAction(StartVisit, IsVisitorIdle);
			}

			StartCoroutine(GachaHistoryCheck());
		}
	}
}
