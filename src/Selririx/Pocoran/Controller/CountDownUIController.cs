/*
 * Drives an on-screen countdown: Initialize sets the count and starts a coroutine that decrements
 * it once per interval, updating the text, the optional punch-scale and color effects, and
 * publishing each change. When the count reaches zero the controller resets itself if isAutoReset
 * is set and only then publishes finish, so finish subscribers see the reset state.
 */
#region using

using System;
using System.Collections;
using DG.Tweening;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace Selririx.Pocoran.Controller
{
	public class CountDownUIController : Framework.CustomMonoBehaviour
	{
		#region Member Variables

		[SerializeField]
		private Text countText;

		[SerializeField]
		private Text messageText;
		
		[SerializeField]
		private Image backgroundImage;

		[SerializeField]
		private float punchScale = 0.3f;

		[SerializeField]
		private bool hasScaleEffect;

		[SerializeField]
		private float thresholdY = 0.2f;

		[SerializeField]
		private Color colorY = Color.yellow;

		[SerializeField]
		private float thresholdR = 0.1f;

		[SerializeField]
		private Color colorR = Color.red;

		[SerializeField]
		private Color colorDefault = Color.black;
		
		[SerializeField]
		private bool hasChangeColorEffect;

		private int _initialCount;

		private int _currentCount;

		private float _intervalSecond = 1f;

		private string _message;

		[SerializeField]
		private bool isAutoReset = true;

		private DG.Tweening.Tweener _punchTweener;
		
		private readonly Subject<CountDownUIController> onFinish = new Subject<CountDownUIController>();
		private readonly Subject<CountDownUIController> onCountChange = new Subject<CountDownUIController>();

		#endregion

		#region  Properties
		
		/// <summary>
		/// 現在のカウント
		/// </summary>
		public int CurrentCount
		{
			get { return _currentCount; }
		}

		/// <summary>
		/// 閾値
		/// </summary>
		public float Threshold
		{
			// Fraction of the count still left, e.g. 2 left of 10 gives 0.2.
			get { return ((float)_currentCount) / _initialCount; }
		}

		/// <summary>
		/// OnFinishをobservable化
		/// </summary>
		public IObservable<CountDownUIController> OnFinishAsObservable
		{
			get { return this.onFinish; }
		}
		
		public IObservable<CountDownUIController> OnCountChangeAsObservable
		{
			get { return this.onCountChange; }
		}

		#endregion

		public void Initialize(int count, string message = null, float intervalSecond = 1f)
		{
			_initialCount = count;
			_currentCount = count;
			_intervalSecond = intervalSecond;
			_message = message ?? string.Empty;
			this.messageText.text = _message;
			this.countText.text = _currentCount.ToString();
			this.countText.color = colorDefault;

			// The first decrement runs inside this call, before any wait: with count 3 the text
			// goes from 3 to 2 at once, then to 1 and 0 one interval apart, and finish fires one
			// interval after reaching 0.
			StartCoroutine(CountDownCoroutine());
		}

		/// <summary>
		/// メッセージを更新する
		/// </summary>
		public void RefreshMessage(string newMessage)
		{
			_message = newMessage;
			this.messageText.text = _message;
		}

		private IEnumerator CountDownCoroutine()
		{
			while (true)
			{
				if (_currentCount <= 0)
				{
					if (isAutoReset)
					{
						Reset();
					}
					this.onFinish.OnNext(this);
					yield break;
				}

				UICountDown();
				yield return new WaitForSeconds(_intervalSecond);
			}
		}


		public void Reset()
		{
			// 計算処理は初期化
			_initialCount = 0;
			_currentCount = 0;
			_intervalSecond = 1f;
			_message = null;
			this.countText.color = colorDefault;

			// Kills the looping punch tween; without this the scale effect would keep playing
			// after the countdown ends.
			if (_punchTweener != null) _punchTweener.Kill();
		}

		/// <summary>
		/// カウントダウンフェーズのUI
		/// </summary>
		private void UICountDown()
		{
			_currentCount = --_currentCount;
			_currentCount = Math.Max(0, _currentCount);

			countText.text = _currentCount.ToString();
			
			if (hasScaleEffect && _punchTweener == null)
			{
				var punchVector = Vector3.one * punchScale;
				// SetLoops(-1) repeats the punch with no end, one cycle per interval, until Reset
				// kills it; it is created only while _punchTweener is null.
				_punchTweener = countText.transform.DOPunchScale(punchVector, _intervalSecond, 5)
					.SetLoops(-1);
			}
			
			if (hasChangeColorEffect)
			{
				// Red is checked before yellow: with the default thresholds 0.1 and 0.2 and an
				// initial count of 10, the text turns yellow at 2 (0.2) and red at 1 (0.1).
				if (thresholdR >= this.Threshold)
				{
					this.countText.color = this.colorR;
				}
				else if (thresholdY >= this.Threshold)
				{
					this.countText.color = this.colorY;
				}
			}
			this.onCountChange.OnNext(this);
		}
	}
}
