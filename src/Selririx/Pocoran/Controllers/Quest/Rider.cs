/*
 * Ride-on object that carries the player on its machine transform while they take part. Joining
 * reparents the player under the machine. PlayAnimation starts an optional sound copy, the
 * machine's Animation components and the player's animation chain. Leaving detaches the player,
 * resets scale and rotation, stops and releases the sound, and rewinds the machine unless it plays
 * from Awake.
 */
using UnityEngine;
using Selririx.Pocoran.Controllers.Outing;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Controllers;

namespace Selririx.Pocoran.Controllers.Quest
{
	public class Rider : NonTaskObjectBaseController
	{
		#region SerializeField
		[SerializeField]
		private Transform machine;
		[SerializeField]
		private Animation[] defaultAnimes;
		[SerializeField]
		private string[] playerAnimes;
		[SerializeField]
		private Pocoran.Managers.SoundManager eventSE;
		[SerializeField]
		private bool playOnAwake;
		[SerializeField]
		private bool loveMachine;
		#endregion

		private Pocoran.Managers.SoundManager iEventSE;

		protected override void Awake ()
		{
			base.Awake ();
			if (playOnAwake) {
				PlayDefaultAnime ();
			}
		}

		public override Vector3 GetWorldActionPoint (ActionPoint actionPoint)
		{
			// Action points are offset by the machine's local position, so they follow the machine
			// rather than the object's root.
			return this.transform.TransformPoint (actionPoint.actionPoint + this.machine.localPosition);
		}

		public override void SetCurrentActionPoint (Vector3 worldPos)
		{
			this.actionPoints.SetCurrent (worldPos, this.machine.localPosition);
		}

		#region implemented abstract members of NonTaskObjectBaseController
		protected override void OnIncrease (OutingPlayerController player, ParticipationInfo participationInfo)
		{
			// プレイヤーをマシンの子に移動
			if(player != null)
			{
				player.transform.SetParent (this.machine);
			}
		}
		protected override void OnDecrease (OutingPlayerController player, ParticipationInfo participationInfo)
		{
			if (player != null) {
				// プレイヤーをマシンから離す
				player.transform.SetParent (null);
				// Reset to identity after detaching, which discards any scale or rotation picked
				// up while parented to the machine.
				player.transform.localScale = UnityEngine.Vector3.one;
				player.transform.localRotation = Quaternion.Euler (0,0,0);
				if (iEventSE != null) {
					iEventSE.Stop ();
					iEventSE.DestroyOnFinish();
					iEventSE = null;
				}
				// Machines that animate from Awake keep running when the rider leaves.
				if (!playOnAwake) {
					StopDefaultAnime ();
				}
			}
		}

		protected override void PlayAnimation (OutingPlayerController player, ParticipationInfo participationInfo, bool inplay)
		{
			if (eventSE != null) {
				iEventSE = Pocoran.Managers.SoundManager.Instantiate (eventSE);
				iEventSE.Play();
			}
			// マシン動作開始
			PlayDefaultAnime();
			// プレイヤー動作開始
			PlayPlayerAnime(player, inplay);
		}
		#endregion

		private void PlayDefaultAnime()
		{
			if ((defaultAnimes == null) || (defaultAnimes.Length == 0)) {
				return;
			}
			// マシンの残りの動作
			foreach (var anime in this.defaultAnimes) {
				anime.Play();
			}
		}

		private void StopDefaultAnime()
		{
			if ((defaultAnimes == null) || (defaultAnimes.Length == 0)) {
				return;
			}
			// マシンの残りの動作
			foreach (var anime in this.defaultAnimes) {
				anime.Stop();
				anime.Rewind ();
				// Sampling the clip at time 0 puts the machine straight back in its first pose
				// instead of where it stopped.
				anime.clip.SampleAnimation (anime.gameObject, 0);
			}
		}

		private void PlayPlayerAnime(OutingPlayerController player, bool inplay)
		{
			if ((player == null) || (this.playerAnimes == null) || (this.playerAnimes.Length == 0)) {
				return;
			}
			// 開始アニメーション
			this.PlayPlayerAnime (player, 0, inplay);
		}

		private void PlayPlayerAnime(OutingPlayerController player, int idx, bool inplay)
		{
			var isLast = ((idx >= this.playerAnimes.Length - 1));
			// With inplay set, the chain jumps directly to the last animation. For example, with
			// three animations it starts at index 2.
			if (inplay && !isLast) {
				this.PlayPlayerAnime (player, idx + 1, inplay);
				return;
			}
			// Only the last animation loops, and each earlier one starts the next from its
			// completion callback.
			player.SetSkeletonAnimation(this.playerAnimes[idx], isLast, () => 
				{
					if (!isLast) {
						// 開始動作が終わったので、次のアニメーション
						this.PlayPlayerAnime (player, idx + 1, inplay);
					}
				});
		}
	}
}
