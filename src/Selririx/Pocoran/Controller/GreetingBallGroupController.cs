/*
 * Downloads the greetings on Start and lays out one ball per greeting at a fixed step; each ball
 * forwards pointer clicks to its own touched handler. greetingBallReady becomes true after success
 * or failure, and on failure no balls exist, so IsTouchedAllComplete returns true.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using UniRx.Triggers;
using Selririx.Framework;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// 部屋に届いた挨拶を挨拶ボールとして並べ、タッチで受け取らせる
	/// </summary>
	public class GreetingBallGroupController : CustomMonoBehaviour
	{
		public GreetingBallController ballPrefab;
		public Transform container;
		/// <summary>ボールを並べる間隔</summary>
		public Vector3 interval = new Vector3(1.2f, 0f, 0f);

		/// <summary>ボールを並べ終えたか</summary>
		public bool greetingBallReady;

		private readonly List<GreetingBallController> balls = new List<GreetingBallController>();

		private void Start()
		{
			new GreetingDao().Download(greetings =>
			{
				CreateBalls(greetings);
				greetingBallReady = true;
			}, error =>
			{
				Debug.LogWarning(error);
				greetingBallReady = true;
			});
		}

		/// <summary>すべてのボールがタッチされたか</summary>
		public bool IsTouchedAllComplete()
		{
			// Destroyed balls compare equal to null in Unity and count as touched, and an empty
			// list also yields true.
			return balls.TrueForAll(ball => ball == null || ball.isTouched);
		}

		private void CreateBalls(Greeting[] greetings)
		{
			if (greetings == null || ballPrefab == null) return;
			Transform parent = container != null ? container : transform;
			for (int i = 0; i < greetings.Length; i++)
			{
				GreetingBallController ball = Instantiate(ballPrefab);
				ball.transform.SetParent(parent, false);
				// Ball i sits at interval times i, so with the default step the third ball (i = 2)
				// is at x = 2.4.
				ball.transform.localPosition = interval * i;
				ball.gameObject.SetActive(true);
				ball.Initialize(greetings[i]);
				ball.SetUserThumbnail();
				// The click subscription is tied to the ball's lifetime, so destroying a ball ends
				// it.
				GetOrAddComponent<ObservablePointerClickTrigger>(ball.gameObject)
					.OnPointerClickAsObservable()
					.Subscribe(_ => ball.BallTouched())
					.AddTo(ball);
				balls.Add(ball);
			}
		}
	}
}
