/*
 * Plays an Animation and reports completion on the first Update frame in which it is no longer
 * playing.
 */
using System;
using Selririx.Pocoran.Common;
using UnityEngine;
using UniRx;

namespace Selririx.Pocoran.Controller {
	/// <summary>
	/// Animationを再生し、再生が終わったら完了を通知するAsyncActionBehaviour
	/// </summary>
	public class AsyncAnimationComponent : AsyncActionBehaviour {
		[SerializeField]
		private Animation animationClip;

		public override void Invoke(Action onCompleted)	 {
			// 再生
			animationClip.Play();

			Observable.EveryUpdate()
				.Where (_ => !animationClip.isPlaying)
				.FirstOrDefault()
				.Subscribe (_ => {
					onCompleted();
				});
		}
	}
}
