/*
 * Moves a player to a destination, and then calls onComplete after duration seconds. Only the
 * owning client sets the synced position and moves the camera. Every client runs the timer.
 */
using System;
using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Managers.Outing;
using UniRx;
using UnityEngine;
namespace Selririx.Pocoran.Controllers.Quest
{
	/// <summary>
	/// プレーヤーを行き先へ飛ばす
	/// </summary>
	public class Teleporter : CustomMonoBehaviour
	{
		[SerializeField]
		private Transform destination;
		[SerializeField]
		private float duration = 0.5f;
		public Vector3 Destination
		{
			get
			{
				// Without a destination set, the teleporter's own position is used.
				return (this.destination != null) ? this.destination.position : base.transform.position;
			}
		}
		/// <summary>
		/// 自分のプレーヤーを飛ばす
		/// </summary>
		public void Fly(Action onComplete = null)
		{
			// Targets the local player taken from OutingPlayerManager.
			this.Fly(OutingPlayerManager.Instance.PlayerController, onComplete);
		}
		/// <summary>
		/// プレーヤーを飛ばす. 位置の同期は持ち主が行う
		/// </summary>
		public void Fly(OutingPlayerController player, Action onComplete)
		{
			// When there is no player, onComplete still runs at once, so callers waiting on it do
			// not hang.
			if (player == null)
			{
				if (onComplete != null)
				{
					onComplete();
				}
				return;
			}
			Vector3 position = this.Destination;
			// For a player owned by another client, nothing moves here. That client's own call
			// sends the position to all.
			if (player.photonView.isMine)
			{
				player.SetPositionSync(position, PhotonTargets.All);
				CameraMoveManager.Instance.MoveOnPlayer(position, this.duration);
			}
			// The timer is tied to this component, so destroying the teleporter before it fires
			// drops onComplete.
			Observable.Timer(TimeSpan.FromSeconds((double)this.duration)).Subscribe(delegate(long _)
			{
				if (onComplete != null)
				{
					onComplete();
				}
			}).AddTo(this);
		}
	}
}
