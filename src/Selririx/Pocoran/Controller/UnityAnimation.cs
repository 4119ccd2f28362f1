/*
 * Plays the Animation component on the same object, using clipName or the default clip. It calls
 * back once that component stops playing.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// 同じオブジェクトの Animation を再生し、終わったら知らせる
	/// </summary>
	public class UnityAnimation : MonoBehaviour
	{
		/// <summary>再生するクリップ名(空なら既定のクリップ)</summary>
		public string clipName;

		/// <summary>再生する. 終わったら onComplete</summary>
		public void Play(Action onComplete)
		{
			var animation = GetComponent<UnityEngine.Animation>();
			if (animation == null)
			{
				// Without an Animation the callback still runs, at once, so a caller waiting on it
				// goes on.
				if (onComplete != null) onComplete();
				return;
			}
			if (string.IsNullOrEmpty(clipName))
			{
				animation.Play();
			}
			else
			{
				animation.Play(clipName);
			}
			if (onComplete != null)
			{
				StartCoroutine(WaitEnd(animation, onComplete));
			}
		}

		private IEnumerator WaitEnd(UnityEngine.Animation animation, Action onComplete)
		{
			// Checked every frame; the wait also ends if the Animation is destroyed mid-play.
			yield return new WaitWhile(() => animation != null && animation.isPlaying);
			onComplete();
		}
	}
}
