/*
 * Moves the local player out of an area when they tap outside it after entering, optionally after
 * a confirmation popup. Once the player connects, the area input receives the player's position
 * each time a move ends. Every later entry then arms a one-shot watcher for taps outside the area
 * and not on UI. Escape either asks first or moves at once. MovePlayer syncs the player to
 * escapePosition for all clients and moves the camera with the player offset.
 */
using System;
using Selririx.Framework;
using UnityEngine;
using UniRx;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Triggers;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Controllers;

namespace Selririx.Pocoran.Controller {
    /// <summary>
    /// エリアからの離脱コンポーネント
    /// </summary>
	public class AreaEscape : CustomMonoBehaviour {
		[SerializeField]
		private string confirmText;

		[SerializeField]
		private Vector3 escapePosition;

		[SerializeField]
		private bool isConfirm = true;

		private void Start() {
			var input = GetComponent(typeof(IAreaInput)) as IAreaInput;
			if (input == null) {
				return;
			}

			// プレーヤー動作完了時からエリアから離脱したとき動く
			OutingPlayerManager.OnMyPlayerConnectedAsObservable().FirstOrDefault().Subscribe(x => {
			    input.Enable(x.OnMoveEndAsObservable.Select(_ => x.CurrentPosition));
			});

			// Skip(1) drops the value current at subscribe time. Switch replaces the watcher on
			// each new entry, and the watcher itself ends when the player leaves the area.
			input.InArea.Skip(1).Where(x => x).Select(_ => OnTapOutAreaAsObservable(input)).Switch().Subscribe(_ => {
			    Escape(input);
			});
		}

		/// <summary>
		/// エリアからプレーヤーを離脱させます
		/// </summary>
		private void Escape(IAreaInput input) {
			if (isConfirm) {
                // Cancelling re-arms a single tap watcher, so another tap outside the area asks
                // again.
                Action callback = () => {
					OnTapOutAreaAsObservable(input).Subscribe(_ => {
						Escape(input);
					});
				};
				var okButton = new BasicPopup.ButtonInfo(BasicPopup.ButtonType.OK, MovePlayer, true);
				var cancelButton = new BasicPopup.ButtonInfo(BasicPopup.ButtonType.CANCEL, callback, true);
				SingletonMonoBehaviour<PopupManager>.Instance.CreateBasicPopup(confirmText, callback, new BasicPopup.ButtonInfo[]{ okButton, cancelButton });
			} else {
				MovePlayer();
			}
		}

		private void MovePlayer() {
			var player = SingletonMonoBehaviour<OutingPlayerManager>.Instance.PlayerController;
			if (player != null) {
				player.SetPositionSync(escapePosition, PhotonTargets.All);

				var cameraEscapePosition = escapePosition;
				// Only x and y get the camera offset, and the Vector2 cast drops z.
				cameraEscapePosition.x += CameraMoveManager.PlayerCameraOffset.x;
				cameraEscapePosition.y += CameraMoveManager.PlayerCameraOffset.y;
				SingletonMonoBehaviour<CameraMoveManager>.Instance.Move((Vector2)cameraEscapePosition, 0.5f);
			}
		}

		/// <summary>
		/// エリア外のタップを購読する
		/// </summary>
		private IObservable<Vector3> OnTapOutAreaAsObservable(IAreaInput input) {
			return this.OnInputMouseClickAsObservable()
			    .Where(_ => {
			        var pos = Input.mousePosition;
			        // The screen point is passed with z set to 0 before conversion through the
			        // main camera.
			        var worldPos = Camera.main.ScreenToWorldPoint(new Vector3(pos.x, pos.y));
			        return !input.IsInArea(worldPos) && !UGUIUtil.IsPointerOverUIObject();
			    })
			    .Take(1)
			    .TakeUntil(input.InArea.Where(x => !x));
		}

	}
}
