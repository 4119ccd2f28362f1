/*
 * Balloon above a player that plays a sound and sends a Unit on OnTapBalloonObservable when
 * clicked. Create instantiates it, parents it and calls Initialize. Initialize can run again
 * safely, because the click subscription is only made once and is disposed together with this
 * component.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using Selririx.Framework;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Managers;

namespace Selririx.Pocoran.Controllers.Quest
{
	/// <summary>
	/// プレイヤーの頭上に出る吹き出し(あいさつ・おたすけ). タップを知らせる
	/// </summary>
	public class PlayerBalloonController : UIMonoBehaviour
	{
		public Image image;
		/// <summary>吹き出しの文言</summary>
		public Text text;
		public NaviComponent navi;
		/// <summary>タップした時の音</summary>
		public SoundManager balloonSound;

		/// <summary>
		/// Tap events go out through the public property as IObservable, so outside code cannot
		/// push values into the subject.
		/// </summary>
		private readonly Subject<Unit> onTapBalloon = new Subject<Unit>();
		private bool isInitialized;

		/// <summary>吹き出しがタップされた時</summary>
		public IObservable<Unit> OnTapBalloonObservable
		{
			get { return onTapBalloon; }
		}

		/// <summary>prefab から作って parent の子にする</summary>
		public static T Create<T>(T prefab, RectTransform parent) where T : PlayerBalloonController
		{
			T balloon = Instantiate(prefab);
			// Passing false keeps the prefab's local layout under the RectTransform parent, rather
			// than keeping its world position.
			balloon.transform.SetParent(parent, false);
			balloon.Initialize();
			return balloon;
		}

		/// <summary>タップを受け付けるようにする</summary>
		public void Initialize()
		{
			// The navi check comes before the guard, so a later call still supplies a
			// NaviComponent if it was removed or missing.
			if (navi == null)
			{
				navi = GetOrAddComponent<NaviComponent>(gameObject);
			}
			if (isInitialized) return;
			isInitialized = true;
			// Adds the pointer-click trigger if the object lacks one. The sound plays before
			// subscribers are told about the tap.
			GetOrAddComponent<ObservablePointerClickTrigger>(gameObject)
				.OnPointerClickAsObservable()
				.Subscribe(_ =>
				{
					if (balloonSound != null)
					{
						balloonSound.Play();
					}
					onTapBalloon.OnNext(Unit.Default);
				})
				.AddTo(this);
		}

		/// <summary>吹き出しの文言を変える</summary>
		public void SetText(string message)
		{
			if (text != null)
			{
				text.text = message;
			}
		}

		/// <summary>ワールド座標 position に置く</summary>
		public void SetPosition(Vector3 position)
		{
			transform.position = position;
		}

		/// <summary>吹き出しを消す</summary>
		public void Destroy()
		{
			Destroy(gameObject);
		}
	}
}
