/*
 * Pulse effect: it scales the object from its Awake-time size up to extendScale and back over
 * duration, with one run at a time.
 */
using System.Collections;
using UnityEngine;

namespace Selririx.Pocoran.Controllers.Common
{
	/// <summary>
	/// 一瞬大きくなって元に戻る展開アニメ
	/// </summary>
	public class ExtendAnimation : MonoBehaviour
	{
		/// <summary>一番大きい時の倍率</summary>
		public float extendScale = 1.3f;
		/// <summary>全体の秒数</summary>
		public float duration = 0.3f;

		private Vector3 baseScale;
		private Coroutine playing;

		public bool IsPlaying
		{
			get { return playing != null; }
		}

		private void Awake()
		{
			// Taken once, so scale changes made later are overwritten when a pulse ends.
			baseScale = transform.localScale;
		}

		/// <summary>アニメを最初から再生する</summary>
		public void Play()
		{
			// Coroutines cannot start on an inactive object, so Play does nothing then.
			if (!gameObject.activeInHierarchy) return;
			if (playing != null)
			{
				// Restarting mid-pulse begins again from the current frame's curve start.
				StopCoroutine(playing);
			}
			playing = StartCoroutine(InnerPlay());
		}

		private IEnumerator InnerPlay()
		{
			float time = 0f;
			while (time < duration)
			{
				// Sine over 0 to π rises from 0 to 1 and falls back. With 0.3 s and 1.3, the scale
				// peaks at 1.3 times base near 0.15 s.
				float rate = Mathf.Sin(Mathf.PI * time / duration);
				transform.localScale = baseScale * Mathf.Lerp(1f, extendScale, rate);
				yield return null;
				time += Time.deltaTime;
			}
			transform.localScale = baseScale;
			playing = null;
		}
	}
}
