/*
 * Scales the executing player to scaleValue when the gesture starts and back to one when effects
 * end. Only the owning client times the end of the gesture. onCompleted is kept so that
 * OnOtherExecute can finish early. When a new scale gesture starts, it cancels the timer,
 * completes this gesture and sets isAlreadyRestore, so OnCompletedEffects leaves the scale to the
 * new gesture.
 */
using UnityEngine;
using System;
using Selririx.Pocoran.Controllers;
using UniRx;
using DG.Tweening;

namespace Selririx.Pocoran.Controller
{
	public class GestureScaleCommand : GestureCommand
	{
		[SerializeField]
		private Vector3 scaleValue;
		[SerializeField]
		private float doScaleDuration = 0.4f;
		[SerializeField]
		private float duration;

		private IDisposable restoreCancellation;
		private Action onCompleted;
		private bool isAlreadyRestore;

		public override void Execute(OutingPlayerController executePlayer, Action onCompleted)
		{
			// 後続の処理のために保存しておく
			this.onCompleted = onCompleted;

			// Cleared on every run so a restore skipped by an earlier gesture doesn't carry over.
			isAlreadyRestore = false;
			executePlayer.DOScale(scaleValue, doScaleDuration);

			// 計算は client のみ行う
			if (executePlayer.photonView.isMine)
			{
				// Other clients schedule nothing here, so they finish only through OnOtherExecute.
				restoreCancellation = 
					Observable.Timer(TimeSpan.FromSeconds(duration))
							  .Subscribe((_) => this.onCompleted())
							  .AddTo(executePlayer.gameObject);
			}
		}

		public override void OnOtherExecute(OutingPlayerController executePlayer, GestureCommand other)
		{
			if (other.IsMatchType<GestureScaleCommand>())
			{
				if (executePlayer.photonView.isMine && restoreCancellation != null)
				{
					restoreCancellation.Dispose();
				}

				isAlreadyRestore = true;
				if (onCompleted != null)
				{
					onCompleted();
				}
			}
		}

		public override void OnCompletedEffects(OutingPlayerController executePlayer)
		{
			if (!isAlreadyRestore)
			{
				// With the default 0.4, the player tweens back to (1,1,1) over 0.4 seconds.
				executePlayer.DOScale(Vector3.one, doScaleDuration);
			}
		}
	}
}
