/*
 * Runs the room edit scene. Awake stores the current scene's parameters and installs a gate on
 * camera movement. EndOfInitialize sets camera zoom bounds and the grid field. It also connects
 * the header, buttons and light toggle to the interior group edit controller, the state machine
 * and scene changes. Start registers FinalizeScene to dispose the buttons and header when the
 * scene ends, and OnDisable releases their images.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Selririx.Framework;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;
using Prime31;
using UnityEngine;

namespace Selririx.Pocoran.Brains {
	public partial class RoomEditBrain : BaseBrain<RoomEditBrain> {
		public InteriorGroupEditController interiorGroupEditController;
		public CommonHeader header;
		public UICommonButton resetButton;
		public UICommonButton removeButton;
		public UICommonButton saveButton;
		public UICommonButton exchangeButton;
		public SoundManager roomBGM;
		[SerializeField]
		UILightButtonController btnLight;
		[SerializeField]
		UICommonButton sendGiftButton;


		/// <summary>
		/// 初期化が完了しているか.
		/// </summary>
		bool isInitialized;

		public bool IsInitialized {
			get { return this.isInitialized; }
		}

		/// <summary>
		/// ユーザの持っているRoomのリスト
		/// </summary>
		[HideInInspector]
		public List<UserRoom> userRoomList;

		Dictionary<string, object> sceneParams;


		List<ItemEvolutionTree> trees;

		protected override void Awake() {
			base.Awake();
			if( SceneManager.Instance.currentScene != null &&
			SceneManager.Instance.currentScene.info != null ) {
				// sceneParams is only assigned when a current scene and its info exist; otherwise
				// it stays null.
				sceneParams = SceneManager.Instance.currentScene.info;
			}

			// The gate returns false while a popup cover is shown. Otherwise it rescales the
			// pointer height to a 1920-unit reference and returns true only above the item
			// container's position. For example, Screen.height 960 and pointer y 300 give 600.
			Func<bool> callback = () => {
				if( PopupCover.Instance.IsShow ) {
					return false;
				}

				var pointerPosition = Input.mousePosition;
				var inHeightUI = (1920.0f / Screen.height) * pointerPosition.y;

				if( inHeightUI > InteriorItemBrain.Instance.GetCurrentContainerPosition() ) {
					return true;
				}

				return false;
			};

			CameraMoveManager.Instance.term = callback;


		}

		protected override IEnumerator EndOfInitialize() {
			CameraZoomManager.Instance.OnInitialize(new Vector2(-1200, 1400), new Vector2(-900, 950));
			InitGridField();
			this.BuyButtonHidden(sendGiftButton);

			// Reset and remove act only after the OK button of a confirmation popup; cancel does
			// nothing.
			resetButton.onClick = (btn) => {
				PopupManager.Instance.CreateBasicPopup(
					"最初の状態に戻します。" + "\n" +
					"よろしいですか？",
					null,
					new BasicPopup.ButtonInfo(BasicPopup.ButtonType.CANCEL, null),
					new BasicPopup.ButtonInfo(BasicPopup.ButtonType.OK, () => {
					interiorGroupEditController.OnReset(btn, fsm);
				}));
			};
			removeButton.onClick = (btn) => {
				PopupManager.Instance.CreateBasicPopup(
					"全てのアイテムを外します。" + "\n" +
					"よろしいですか？",
					null,
					new BasicPopup.ButtonInfo(BasicPopup.ButtonType.CANCEL, null),
					new BasicPopup.ButtonInfo(BasicPopup.ButtonType.OK, () => {
					interiorGroupEditController.OnRemove(btn, fsm);
				}));
			};
			// Save calls the controller directly, with no confirmation.
			saveButton.onClick = (btn) => {
				interiorGroupEditController.OnSave(btn, fsm);
			};
			exchangeButton.onClick = (btn) => {
				// シーン遷移する前にビジーにしておく(多重遷移を防ぐため)
				fsm.GoBusy();
				OnSendGift();
			};

			header.Init(() => {
				fsm.SendEvent("TAP_BACK");
				// The back event is sent to the state machine first, then GoScene asks the player
				// to confirm discarding changes.
				GoScene("変更を破棄して直前の画面に戻ります。\nよろしいですか？");
			}, null);

			// 電気オンオフ
			btnLight.Setup((UILightButtonController a) => {
				btnLight.controller.Change();
				btnLight.images.Set( btnLight.controller.index, true );
				var setting = UserDataManager.Instance.GetRoomSetting();
				// Only the first room setting is compared and toggled, but the whole list is sent
				// in the update request.
				var roomSetting = setting[0];
				// The server request is made only when the button's new light state differs from
				// the stored setting. A failed request is logged, and the local toggle stays as it
				// is.
				if( roomSetting.IsSettingChanged( btnLight.IsLightOn() ) ) {
					roomSetting.ToggleLightState();
					var dao = new UserRoomSettingUpdateDao();
					dao.Request(
						setting,
						(BlankResponse res) => {},
						(Exception e) => {
							Debug.LogError("部屋設定の更新に失敗しました:e: " + e);
						} );
				}
			} );
			resetButton.Initialize();
			removeButton.Initialize();

			saveButton.Initialize(applySortingOrder: true);
			exchangeButton.Initialize(applySortingOrder: true);
			sendGiftButton.Initialize(applySortingOrder: true);

			isInitialized = true;
			// isInitialized was just set, so this wait in practice lasts until isAllowRender
			// becomes true.
			yield return new WaitUntil(() => {
				return this.isInitialized && isAllowRender;
			});
		}

		public void ExitEditMode() {
			Debug.Log("ExitEditMode");
			// The state machine goes busy before the Room scene loads with empty parameters.
			fsm.GoBusy();
			SceneManager.Instance.Load(SceneManager.SceneName.Room, new Dictionary<string, object>());
		}

		void InitGridField() {
			var fieldRange = new FieldRange();
			fieldRange.originX = -9;
			fieldRange.originY = -9;
			fieldRange.depth = 20;
			fieldRange.width = 20;
			fieldRange.height = 14;
			var fieldState = new GridState(false, true, true);
			GridManager.Instance.Initialize(fieldRange, fieldState);
		}

		void Start() {
			// The end-of-scene callback disposes the buttons and header, while OnDisable only
			// releases their images.
			SceneManager.Instance.SetSceneEndCallback(FinalizeScene);
		}

		void FinalizeScene() {
			resetButton.Dispose();
			removeButton.Dispose();
			saveButton.Dispose();
			exchangeButton.Dispose();
			header.Dispose();
		}

		void OnDisable() {
			resetButton.ReleaseImages();
			removeButton.ReleaseImages();
			saveButton.ReleaseImages();
			exchangeButton.ReleaseImages();
			header.ReleaseImages();
		}

		void OnSendGift( ) {
			var nextArgs = new Dictionary<string, object>();
			SendGiftBrain.PackSceneParam( nextArgs, false );
			// The confirmation message warns that room changes are lost before the scene moves to
			// SendGift with the packed arguments.
			GoScene("部屋の変更は破棄されます。" + "\n" + "よろしいですか？", SceneManager.SceneName.SendGift, nextArgs );
		}
	}
}
