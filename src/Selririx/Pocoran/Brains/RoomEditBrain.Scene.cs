/*
 * Initialization starts PrepareItems next to the base initialization. PrepareItems waits for
 * isInitialized, then gives the user's room list to the edit controller, whose callback sets
 * isAllowRender. GoScene asks for confirmation first: cancel sets the state machine to idle, and
 * OK sets it to busy, then loads sceneName or goes back.
 */
using System.Collections;
using System.Collections.Generic;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Utils;
using UnityEngine;

namespace Selririx.Pocoran.Brains {
	public partial class RoomEditBrain {
		/// <summary>
		/// 家具を並べ終えて描画してよいか.
		/// </summary>
		bool isAllowRender;

		protected override IEnumerator OnInitialize() {
			// Started before the base coroutine is awaited so that it can wait for isInitialized,
			// which the base initialization is expected to set.
			StartCoroutine(PrepareItems());
			yield return base.OnInitialize();
		}

		/// <summary>
		/// マス目ができたら、持っている部屋の家具を編集用に並べる
		/// </summary>
		IEnumerator PrepareItems() {
			yield return new WaitUntil(() => isInitialized);
			userRoomList = UserDataManager.Instance.GetRoom();
			interiorGroupEditController.Init(userRoomList, () => isAllowRender = true);
		}

		/// <summary>
		/// 買い物・交換へのボタンはチュートリアル中は隠す
		/// </summary>
		void BuyButtonHidden(UICommonButton button) {
			if (button != null) {
				// The button is hidden while the new-field tutorial runs and shown otherwise.
				button.gameObject.SetActive(!Tutorial.IsNewFieldTutorial());
			}
		}

		/// <summary>
		/// 編集を捨ててよいか確かめてから移る. sceneName が無ければ直前の画面に戻る
		/// </summary>
		void GoScene(string message, SceneManager.SceneName? sceneName = null, Dictionary<string, object> args = null) {
			PopupManager.Instance.CreateBasicPopup(message, null,
				new BasicPopup.ButtonInfo(BasicPopup.ButtonType.CANCEL, () => fsm.GoIdle()),
				new BasicPopup.ButtonInfo(BasicPopup.ButtonType.OK, () => {
					fsm.GoBusy();
					if (sceneName.HasValue) {
						// A null args becomes an empty dictionary, so Load never receives null.
						SceneManager.Instance.Load(sceneName.Value, args ?? new Dictionary<string, object>());
					} else {
						SceneManager.Instance.Back();
					}
				}));
		}
	}
}
