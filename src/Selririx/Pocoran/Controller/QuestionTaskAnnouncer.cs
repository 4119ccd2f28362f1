/*
 * Shows a karuta round's spoken announcements and its question text for the question task object
 * set in the inspector. Start wires three Rx subscriptions to that object's NextDateTime and
 * CurrentQuestion streams: repeated advance notices that begin announceMinutesBefore the next
 * start, a reply to taps on the skeleton until that notice window opens, and a
 * message-then-question sequence for each question. ShowTextBalloon opens a short-lived speech
 * balloon and can run a continuation when it expires. ShowQuestionBalloon scales this object's own
 * balloon open, types the question and starts the countdown. The tween, timer and balloon fields
 * hold the current display so that each new call can cancel the previous one.
 */
namespace Selririx.Pocoran.Controller
{
	using System;
	using System.Linq;
	using DG.Tweening;
	using Selririx.Framework;
	using Selririx.Pocoran.Controllers.Common;
	using Selririx.Pocoran.Manager;
	using Selririx.Pocoran.Managers.Outing;
	using Selririx.Pocoran.Model;
	using UniRx;
	using UniRx.Triggers;
	using UnityEngine;
	using UnityEngine.UI;

	public class QuestionTaskAnnouncer : CustomMonoBehaviour
	{
		/// <summary>
		/// 単語予告を表示するかどうか
		/// </summary>
		[SerializeField]
		private bool showCountDown = true;

		/// <summary>
		/// 単語予告初回メッセージ
		/// </summary>
		[SerializeField]
		private string firstMessage = "カルタはじめま〜す";

		/// <summary>
		/// 単語予告最終メッセージ
		/// </summary>
		[SerializeField]
		private string lastMessage = "ラストいきま〜す";

		/// <summary>
		/// 単語予告中間メッセージフォーマット。{0} = 回
		/// </summary>
		[SerializeField]
		private string intervalMessagesFormat = "{0}回目いきま〜す";

		/// <summary>
		/// カウントダウンのメッセージ
		/// </summary>
		[SerializeField]
		private string countDownMessage = "カルタ終了まで";

		/// <summary>
		/// メニューの予告に表示するメッセージの頭に付く文字列
		/// </summary>
		[SerializeField]
		private string headMessage = "[カルタ]";

		/// <summary>
		/// 次のカルタ予告メッセージフォーマット {0} = 時刻
		/// </summary>
		[SerializeField]
		private string advenceMessageFormat = "カルタは<color=blue>{0}</color>からです";

		/// <summary>
		/// 先に吹き出しを表示タップ時のメッセージフォーマット {0} = 時刻
		/// </summary>
		[SerializeField]
		private string tapMessageFormat = "<color=blue>{0}</color>に起きなきゃ…ﾑﾆｬﾑﾆｬ";

		/// <summary>
		/// 次のカルタ予告を初めてから予告を表示するまでの時間（分）
		/// </summary>
		[SerializeField]
		private float announceMinutesBefore = 30f;

		/// <summary>
		/// 次のカルタ予告を初めてから定期的に予告を行う間隔（分）
		/// </summary>
		[SerializeField]
		private float announceSpan = 1.0f;

		/// <summary>
		/// 次のカルタ予告の吹き出しを表示する秒数
		/// </summary>
		[SerializeField]
		private float announceDisplayDuration = 10f;

		/// <summary>
		/// 先に吹き出しを表示した際の吹き出しを表示する秒数
		/// </summary>
		[SerializeField]
		private float tapMessageDisplayDuration = 6f;

		/// <summary>
		/// カルタ表示UI
		/// </summary>
		[SerializeField]
		private MultiQuestionTaskObjectController questionTaskObject;

		/// <summary>
		/// カルタテキスト
		/// </summary>
		[SerializeField]
		private Text questionText;

		/// <summary>
		/// カルタ表示時のアイテム画像
		/// </summary>
		[SerializeField]
		private Image answerImage;

		/// <summary>
		/// 吹き出しのアニメーション時間
		/// </summary>
		[SerializeField]
		private float doScaleDuration;

		/// <summary>
		/// テキストのアニメーション時間
		/// </summary>
		[SerializeField]
		private float doTextDuration;

		/// <summary>
		/// カウントダウンUIプレハブ
		/// </summary>
		[SerializeField]
		private CountDownUIController countDownUIPrefab;

		/// <summary>
		/// カルタ読み上げ速度
		/// </summary>
		[SerializeField]
		private float textReadSpeed;

		/// <summary>
		/// ベットの動き
		/// </summary>
		[SerializeField]
		private SkeletonAnimation sk;

		/// <summary>
		/// 吹き出しの色
		/// </summary>
		[SerializeField]
		private Color textBalloonColor = new Color(1, 1, 1, 200.0f / 255.0f);

		[SerializeField]
		private string waitAnimation;

		[SerializeField]
		private string beforeAnimation;

		[SerializeField]
		private string readAnimation;

		private Tweener textTweener;

		private Tweener scaleTweener;

		private IDisposable endTimerDisposable;

		private CountDownUIController countDownUIInstance;

		private CommonTextBalloon textBalloon;

		/// <summary>
		/// 初期化処理
		/// </summary>
		private void Start()
		{
			// Without the task object there is nothing to follow or position against, so the
			// component stays inactive.
			if (this.questionTaskObject == null)
			{
				return;
			}

			this.transform.SetParent(SingletonMonoBehaviour<PlayerBalloonManager>.Instance.balloonContainer);
			// The balloon starts with a Y scale of zero; ShowQuestionBalloon opens it by tweening
			// Y to 0.01 to match X and Z.
			this.transform.localScale = new Vector3(0.01f, 0.0f, 0.01f);
			// The stream below maps each NextDateTime t to a timer due at t minus
			// announceMinutesBefore minus the managed clock, and Switch drops the timer of a
			// replaced time. For t = 12:00, now = 11:00 and 30 minutes, it waits 30 minutes; a due
			// time already in the past fires at once.
			this.transform.position = this.questionTaskObject.BalloonPoint;

			// 初めて次のカルタの検出を行う準備
			IObservable<DateTime> onStartMinuteBeforeAsObervable =
				this.questionTaskObject.NextDateTime
					.Select(t =>
							Observable.Timer(t - TimeSpan.FromMinutes(this.announceMinutesBefore) - ApplicationMonoBehaviour<DateTimeManager>.Instance.GetManagedTime())
								.Select(_ => t))
					.Switch();

			// カルタ表示数分前の検出
			onStartMinuteBeforeAsObervable
				.Where(x => x > ApplicationMonoBehaviour<DateTimeManager>.Instance.GetManagedTime())
				.SelectMany(x => Observable.Merge<long>(Observable.Return(0L), Observable.Interval(TimeSpan.FromMinutes(this.announceSpan)))
						.TakeUntil(this.questionTaskObject.CurrentQuestion.Skip(1))		// 既に問題が表示されていたら吹き出し表示を停止する
						.Select(_ => x))
				.Subscribe(x =>
				{
					// Each notice fires once immediately and then every announceSpan minutes,
					// until CurrentQuestion emits after its first value. It is skipped entirely
					// when t itself has passed. The skeleton only switches to the lead-in
					// animation when it is idle in the wait animation.
					if (this.sk.AnimationName == this.waitAnimation)
					{
						this.sk.SetAnimation(this.beforeAnimation, loop: false);
					}

					// The start time is shown as hours and minutes, e.g. 12:00 becomes "12:00"
					// inside the advance format.
					string message = string.Format(this.advenceMessageFormat, x.ToString("HH:mm"));
					this.ShowTextBalloon(message, TimeSpan.FromSeconds(this.announceDisplayDuration), showMenuMessage: true);
				})
				.AddTo(this.gameObject);

			// Each NextDateTime value resubscribes to the click stream, and Switch drops the
			// previous subscription. Taps are answered only until the notice timer for that time
			// fires.
			questionTaskObject.NextDateTime
				.Select(x => this.GetOrAddComponent<ObservablePointerClickTrigger>(this.sk.gameObject).OnPointerClickAsObservable()
						.TakeUntil(onStartMinuteBeforeAsObervable)
						.Select(_ => x))
				.Switch()
				.Subscribe(x =>
					{
						string message = string.Format(this.tapMessageFormat, x.ToString("HH:mm"));
						// Tap replies stay out of the left menu, unlike the advance notices.
						this.ShowTextBalloon(message, TimeSpan.FromSeconds(this.tapMessageDisplayDuration), showMenuMessage: false);
					})
				.AddTo(this.gameObject);

			// カルタ開始時の準備
			questionTaskObject.CurrentQuestion
				.Where(x => x.question != null)
					.Subscribe(x =>
						{
							// For example, question 5 of 5 is the last one.
							bool lastQuestion = x.number == x.totalCount;

							// 表示テキストを有効
							this.questionText.gameObject.SetActive(true);

							QuestionTaskData data = this.questionTaskObject.QuestionData;
							float intervalTime = data.IntervalTime;
							float limitTime = data.LimitTime;

							if (this.sk != null)
							{
								this.sk.SetAnimation(this.readAnimation, loop: true);
							}

							if (this.textBalloon != null)
							{
								// 終了アニメーション再生
								this.textBalloon.Close();
							}

							// The message phase runs only while less than intervalTime has
							// elapsed. With limit 60 and interval 5, a remaining time of 58 s
							// shows the message for 5 s and then the question with 53 s. A
							// remaining time of 50 s goes straight to the question.
							if (x.remainingTime.TotalSeconds > limitTime - intervalTime)
							{
								// インターバル時間を過ぎてない場合のみ、メッセージを表示

								// 説明メッセージを表示
								string message = string.Empty;

								// Question 1 is checked first, so a one-question round shows
								// firstMessage rather than lastMessage.
								if (x.number == 1)
								{
									message = this.firstMessage;
								}
								else if (lastQuestion)
								{
									message = this.lastMessage;
								}
								else
								{
									message = string.Format(this.intervalMessagesFormat, x.number);
								}

								TimeSpan intervalTimeSpan = TimeSpan.FromSeconds(intervalTime);

								// コールバック実行
								this.ShowTextBalloon(message, intervalTimeSpan, onCompleted: () =>
								{
									// The question's time is reduced by the message time so that
									// both end at the same moment.
									this.ShowQuestionBalloon(x.remainingTime - intervalTimeSpan, x.question.text, lastQuestion);
								});
							}
							else
							{
								// 即座に出題を始める
								this.ShowQuestionBalloon(x.remainingTime, x.question.text, lastQuestion);
							}
						});
		}

		private void ShowQuestionBalloon(TimeSpan remainingTime, string text, bool last)
		{
			// Killing the earlier typing and scale tweens and disposing its end timer keeps a
			// previous question from acting on this one.
			this.questionText.text = string.Empty;
			if (this.textTweener != null)
			{
				this.textTweener.Kill(complete: false);
			}

			if (this.scaleTweener != null)
			{
				this.scaleTweener.Kill(complete: false);
			}

			if (this.endTimerDisposable != null)
			{
				this.endTimerDisposable.Dispose();
			}

			TaskAnswerItemController item = this.questionTaskObject.CurrentCorrectAnswerItem;
			if (this.answerImage != null && item != null)
			{
				// 正解アイテム画像を差し替え
				SpriteRenderer spr = item.MainRenderer as SpriteRenderer;
				if (spr != null)
				{
					this.answerImage.sprite = spr.sprite;
				}
			}

			// 吹き出し表示
			this.scaleTweener = this.transform.DOScaleY(0.01f, this.doScaleDuration)
				.OnComplete(() =>
					{
						// 実行時間を終了時間
						float duration = (float)remainingTime.TotalSeconds;

						// カウントダウンUIの表示
						if (this.showCountDown)
						{
							// 表示テキスト位置生成処理
							if (this.countDownUIInstance == null)
							{
								// The countdown UI is created whenever it is missing, including
								// after a previous end timer destroyed it. Otherwise the existing
								// instance is only reinitialised.
								CommonCanvasInfo canvasInfo = SingletonMonoBehaviour<CommonCanvasManager>.Instance.GetCommonCanvasInfo("UICanvas.Low.Panel.EventUI.RightButton");
								this.countDownUIInstance = (CountDownUIController)Instantiate(this.countDownUIPrefab);
								this.countDownUIInstance.transform.SetParent(canvasInfo.Rect, false);
								this.countDownUIInstance.transform.localScale = Vector3.one;
							}
							// The cast truncates the remaining time, so 52.7 s shows as 52. Typing
							// uses doTextDuration, capped at that remaining time.
							this.countDownUIInstance.Initialize((int)duration, this.countDownMessage);
						}

						// カルタ文訳降り表示
						this.textTweener = this.questionText.DOText(text, (this.doTextDuration < duration ? this.doTextDuration : duration));

						// カルタ表示終了処理
						this.endTimerDisposable = Observable
								.Timer(remainingTime)
								.Subscribe(_ =>
								{
									// The close tween is stored so that a following question can
									// kill it.
									this.scaleTweener = this.transform.DOScaleY(0.0f, this.doScaleDuration);

									// カルタが終了されたときだけ表示文章を消す
									if (last)
									{
										// Only after the last question are the text hidden and the
										// skeleton returned to its wait animation.
										this.questionText.gameObject.SetActive(false);

										if (this.sk != null)
										{
											this.sk.SetAnimation(this.waitAnimation, loop: true);
										}
									}

									if (this.countDownUIInstance != null)
									{
										Destroy(countDownUIInstance.gameObject);
									}
								})
								.AddTo(this.gameObject);

						// メッセージの出力
						LeftMenu leftMenu = SingletonMonoBehaviour<Selririx.Pocoran.Controllers.Common.Menu>.Instance.leftMenu;
						leftMenu.MessageMode = MenuMessageMode.ForceDisplay;
						// The menu shows headMessage plus the question with line breaks removed,
						// so a two-line question appears on one line.
						leftMenu.SetText(this.headMessage + text.Replace(Environment.NewLine, string.Empty));
					});
		}

		private void ShowTextBalloon(string message, TimeSpan displayTime, bool showMenuMessage = true, Action onCompleted = null)
		{
			// Closing the previous balloon first keeps a single speech balloon on screen.
			if (this.textBalloon != null)
			{
				// 終了アニメーション再生
				this.textBalloon.Close();
			}

			this.textBalloon = SingletonMonoBehaviour<PlayerBalloonManager>.Instance.CreateTextBalloon();
			this.textBalloon.SetPosition(this.questionTaskObject.BalloonPoint)
				.SetTipPoint(CommonTextBalloon.TipPoint.DownCenter)
				.SetBalloonColor(this.textBalloonColor)
				.DoScaleY(0.4f)
				.ReadMessage(message, duration: this.textReadSpeed);

			if (showMenuMessage)
			{
				// メニューにメッセージ表示
				LeftMenu leftMenu = SingletonMonoBehaviour<Selririx.Pocoran.Controllers.Common.Menu>.Instance.leftMenu;
				leftMenu.MessageMode = MenuMessageMode.ForceDisplay;
				leftMenu.SetText(this.headMessage + message);
			}

			// メッセージ表示時間が終了したら、、
			Observable.Timer(displayTime)
				.Subscribe(_ =>
				{
					// The continuation runs before the close. The timer is tied to the balloon it
					// was created with, so if that balloon's object is destroyed first, neither
					// runs.
					if (onCompleted != null)
					{
						onCompleted();
					}

					this.textBalloon.Close();
				})
				.AddTo(this.textBalloon.gameObject);
		}
	}
}
