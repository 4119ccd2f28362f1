/*
 * Runs a timed, multi-question quiz task on a field object and keeps every client on the same
 * question set. Initialize places the object and answers "RequestIds" events with a question and
 * placement selection. The selection is chosen on first request and reused until a section ends.
 * SetNextObserver then drives a repeating cycle: wait until the next scheduled time, fetch the ids
 * from the master client (RequestSelectQuestionIds), load answer items (PrepareToStart), and step
 * through the questions (StartSection, ApplyCurrentQuestion). OnFinishSection then resets the
 * shared selection and the item map before the cycle schedules itself again.
 */
using ExitGames.Client.Photon;
using Selririx.Framework;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Util;
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// Snapshot of the running question, published through CurrentQuestion; number is 1-based, so
	/// the third question of five is number 3 with totalCount 5.
	/// </summary>
	public struct QuestionProgress
	{
		public QuestionTaskData.Question question;

		public int totalCount;

		public int number;

		public TimeSpan remainingTime;

		public QuestionProgress(QuestionTaskData.Question question, int totalCount, int number, TimeSpan remainingTime)
		{
            this.number = number;
            this.question = question;
			this.remainingTime = remainingTime;
			this.totalCount = totalCount;
		}
	}

	public class MultiQuestionTaskObjectController : TaskObjectBaseController
	{
		#region define
		[SerializeField]
		private string defaultResolveStatus;

		[SerializeField]
		private bool isWaitLimit;

		[SerializeField]
		private string wrongMessage = "おてつき！";
		#endregion

		# region General Method.
		public override IObservable<ActionPoint> OnTapAsObservalbe => onSelect;
		public override bool IsMoveNecessary => false;
		public override bool IsAnimationClear => false;
		public override bool RequiredStart => false;
		/// <summary>
		/// Once a correct item has been chosen, the advent point moves to that item's position.
		/// </summary>
		public override Vector3 AdventPoint => selectedCorrectAnswerItem != null ? selectedCorrectAnswerItem.transform.position : base.AdventPoint;
		#endregion

		#region Task Object Method.
		public override void Initialize(Transform parent, FieldObject fieldObject, MappedFieldObject mappedFieldObject)
		{
			FieldObject = fieldObject;
			MappedInfo = mappedFieldObject;
			InstanceId = mappedFieldObject.fieldObjectInstanceId;

			transform.position = mappedFieldObject.position;
			transform.localRotation = Quaternion.AngleAxis(mappedFieldObject.rotation, new Vector3(0.0f, 1.0f, 0.0f));
			transform.SetParent(parent);

			var heightOffset = transform.position.y;
			// Higher objects draw earlier and larger z draws later. For example, y 0.5 and z 2
			// give -50 + 200 = 150.
			var baseOrder = (int)(-heightOffset * 100f) + (int)(mappedFieldObject.z * 100f);
			SetSortingOrder(baseOrder);
			SetRecastTime(new RecastTime(mappedFieldObject.lastActionedAt, mappedFieldObject.recastAt, fieldObject.IsRecastable), mappedFieldObject.now);
			var mappedId = (int)mappedFieldObject.mappedFieldObjectId;
			// Replies to selection requests on this object's event channel. Ids are only picked
			// when no selection is held, so every requester gets the same arrays until
			// OnFinishSection clears selectedQuestionIds.
			PhotonUtil.OnRecievedCustomEventAsObservable<string>(mappedId).Where(x => x.Item1 == RequestSelectIdsPass).Subscribe(x =>
			{
				if (selectedQuestionIds == null || selectedPlacementIndexes == null)
				{
					this.selectedQuestionIds = questionData.SelectQuestions();
					this.selectedPlacementIndexes = questionData.SelectPlacements();
				}

				// The reply goes only to the requester named in the event's second item and
				// carries the "ReturnIds" tag that RequestSelectQuestionIds waits for.
				PhotonUtil.SendCustomEvent((int)MappedId, new[] { x.Item2 },
											EventCaching.DoNotCache,
											new object[] { ReturnSelectIdsPass, selectedQuestionIds, selectedPlacementIndexes });
			}).AddTo(gameObject);

			// Starts the self-renewing question cycle, tied to this GameObject's lifetime.
			SetNextObserver().Subscribe().AddTo(gameObject);
		}

		public override void OnTaskEnd()
		{
			IsParticipating = false;
		}

		public override void OnTaskStart()
		{
			IsParticipating = true;
			// Uses the current question's resolve status, or defaultResolveStatus when that status
			// is null or empty.
			var resolveStatus = currentQuestion.Value.question.resolveStatus;
			FinishNotify(true, !string.IsNullOrEmpty(resolveStatus) ? resolveStatus : defaultResolveStatus);
		}

		public override void OnTaskSuccess(Action onComplete)
		{
			onComplete();

			if (selectedCorrectAnswerItem != null)
			{
				selectedCorrectAnswerItem.OnSuccess();
			}
		}
		#endregion

		#region Main Logic.
		#region Question Observer.
		/// <summary>
		/// Returns an empty stream once FindNextDateTime has no later time, which ends the cycle.
		/// Otherwise it stores that time in nextDateTime, which StartSection measures elapsed time
		/// against.
		/// </summary>
		private IObservable<long> SetNextObserver()
		{
			var currentTime = DateTimeManager.Instance.GetManagedTime();
			var nextTime = questionData.FindNextDateTime(currentTime);

			if (nextTime == null)
			{
				return Observable.Empty<long>();
			}
			nextDateTime.Value = nextTime.Value;

			// If the app is paused, the timer below is cut off by TakeUntil. This listener waits
			// for the next unpause and starts a fresh cycle that recomputes the wait from the
			// current time.
			var unpauseActiondisposable = MainThreadDispatcher.OnApplicationPauseAsObservable().FirstOrDefault(x => !x).Subscribe(_ => SetNextObserver().Subscribe()).AddTo(gameObject);

			// When the timer fires, the unpause listener is disposed so a later pause/unpause
			// cannot start a second cycle. The trailing SelectMany(SetNextObserver) schedules the
			// next section after this one completes.
			return Observable.Timer(nextTime.Value - currentTime).TakeUntil(MainThreadDispatcher.OnApplicationPauseAsObservable().Where(x => x))
				.Do(_ => unpauseActiondisposable.Dispose()).SelectMany(_ => RequestSelectQuestionIds()).SelectMany(x => PrepareToStart(x.Item2, x.Item3))
				.SelectMany(_ => StartSection()).DoOnCompleted(OnFinishSection).SelectMany(_ => SetNextObserver());
		}

		/// <summary>
		/// Asks the master client for the section's ids and repeats the request every 3 seconds
		/// until the first "ReturnIds" reply arrives. The caller's subscription to the returned
		/// stream delivers that reply.
		/// </summary>
		private IObservable<Tuple<string, int[], int[], int>> RequestSelectQuestionIds()
		{
			var responceTask = PhotonUtil.OnRecievedCustomEventAsObservable<string, int[], int[]>((int)MappedId)
										 .Where(x => x.Item1 == ReturnSelectIdsPass).FirstOrDefault();

			PhotonUtil.SendCustomEvent((int)MappedId, ReceiverGroup.MasterClient, EventCaching.DoNotCache, new object[] { RequestSelectIdsPass });

			Observable.Interval(TimeSpan.FromSeconds(3))
											  .TakeUntil(responceTask)
											  .Subscribe(_ => PhotonUtil.SendCustomEvent((int)MappedId, ReceiverGroup.MasterClient, EventCaching.DoNotCache, new object[] { RequestSelectIdsPass }))
											  .AddTo(gameObject);

			return responceTask;
		}
		#endregion

		#region Question Logic.
		/// <summary>
		/// Coroutine that builds answerItemControllers for the selection. It skips entries whose
		/// placement index is out of range, whose question id is unknown, whose answer item is
		/// missing, or whose item is already registered. It then yields frame by frame until every
		/// expected item has been counted as prepared.
		/// </summary>
		private IEnumerator PrepareToStart(int[] questionIds, int[] placementIndexes)
		{
			selectedQuestionIds = questionIds;
			selectedPlacementIndexes = placementIndexes;

			var questions = questionData.Questions;
			var placements = questionData.Placements;
			var answerItems = questionData.AnswerItems;

			var preparedAnswerItemCount = 0;
			var expectedAnswerItemCount = 0;

			for (var i = 0; i < selectedQuestionIds.Length; i++)
			{
				var id = selectedQuestionIds[i];
				var placementIndex = selectedPlacementIndexes[i];

				if (placementIndex > placements.Length - 1)
				{
					continue;
				}
				var placement = placements[placementIndex];

				if (!questions.ContainsKey(id))
				{
					continue;
				}
				var answer = questions[id].answer;
				var answerItem = answerItems.FirstOrDefault(x => x.id == answer.answerItemId);

				if (answerItem == null || answerItemControllers.ContainsKey(answerItem.id))
				{
					continue;
				}
				expectedAnswerItemCount++;

				if (answerItem.isRequiredToDownload)
				{
					SingleAssetBundleManager.Instance.Load<GameObject>(answerItem.bundleId, false)
											.SubscribeWithState2(placement, answerItem, (x, p, ai) =>
											{
												// Counted before the duplicate and missing-component
												// checks, so each started load counts toward
												// expectedAnswerItemCount and the wait loop can
												// finish.
												preparedAnswerItemCount++;
												if (answerItemControllers.ContainsKey(ai.id))
												{
													return;
												}

												var instance = GameObject.Instantiate(x) as GameObject;
												var controller = instance.GetComponent<TaskAnswerItemController>();

												if (controller == null)
												{
													return;
												}
												instance.transform.SetParent(transform);
												controller.Initialize(p);

												answerItemControllers[ai.id] = controller;
												// Selections are handled two frames late. A correct
												// item is remembered for AdventPoint and triggers
												// onSelect; a wrong one shows wrongMessage and plays
												// the wrong animation.
												controller.OnSelectAsObservable.DelayFrame(2).Subscribe(y =>
												{
													var playerController = OutingPlayerManager.Instance.PlayerController;

													if (y.IsCorrect.Value)
													{
														selectedCorrectAnswerItem = y;
														playerController.SetAnimationKeySync(correctPlayerAnimation);
														onSelect.OnNext(new ActionPoint());
													}
													else
													{
														AlertManager.Instance.ShowAlert(wrongMessage);

														playerController.SetAnimationKeySync(wrongPlayerAnimation);
													}
												});
											}).AddTo(gameObject);
				}
				else
				{
					preparedAnswerItemCount++;

					if (answerItem.itemObject == null)
					{
						continue;
					}

					// Prebuilt items are taken directly from itemObject, without the
					// instantiation, placement and selection wiring applied to downloaded ones.
					var answerItemObject = answerItem.itemObject.GetComponent<TaskAnswerItemController>();

					if (answerItemObject == null)
					{
						continue;
					}

					answerItemControllers[answerItem.id] = answerItemObject;
				}
			}

			while (expectedAnswerItemCount > preparedAnswerItemCount)
			{
				yield return null;
			}
		}

		/// <summary>
		/// Calls OnFinished on each registered item and empties the map. Clearing
		/// selectedQuestionIds makes the next request pick a new selection.
		/// </summary>
		private void OnFinishSection()
		{
			selectedQuestionIds = null;
			foreach (var controller in answerItemControllers.Values)
			{
				if(controller != null)
				{
					controller.OnFinished();
				}
			}
			answerItemControllers.Clear();
		}

		/// <summary>
		/// Joins the section at whichever question is current. Example: LimitTime 10 with 23 s
		/// elapsed gives currentCount 2, number 3 and 10 − 3 = 7 s left. With ActualQuestionCount
		/// 5, ids at indexes 3 and 4 then follow as numbers 4 and 5, each with the full 10 s.
		/// </summary>
		private IObservable<long> StartSection()
		{
			var currentTime = DateTimeManager.Instance.GetManagedTime();

			var actualTotalCount = questionData.ActualQuestionCount;
			var oneLimitTime = questionData.LimitTime;
			var passedTime = (currentTime - nextDateTime.Value).TotalSeconds;
			var currentCount = (int)(passedTime / oneLimitTime);
			var currentNumber = currentCount + 1;
			// Past the last selected id, the section is treated as over and a single value is
			// emitted at once.
			if (currentNumber > selectedQuestionIds.Length)
			{
				return Observable.Return(0L);
			}
			var leftTime = oneLimitTime - (passedTime - currentCount * oneLimitTime);
			var remainingCount = actualTotalCount - currentCount;
			if (remainingCount == 0)
			{
				return Observable.Return(0L);
			}

			return ApplyCurrentQuestion(selectedQuestionIds[currentCount], (float)leftTime, actualTotalCount, currentNumber)
				.ContinueWith(_ => Observable.Concat(selectedQuestionIds.Skip(currentNumber).Take(remainingCount - 1).Select((id, index) => ApplyCurrentQuestion(id, oneLimitTime, actualTotalCount, index + currentNumber + 1))))
				.TakeLast(1)
				.DefaultIfEmpty();
		}

		/// <summary>
		/// Publishes a question and returns a timer that fires when its time runs out. The previous
		/// correct item is reset, and the new one is marked correct only once IntervalTime has
		/// passed.
		/// </summary>
		private IObservable<long> ApplyCurrentQuestion(int questionId, float remainingSeconds, int totalCount, int number)
		{
			var questions = questionData.Questions;

			if (!questions.ContainsKey(questionId))
			{
				return Observable.Return(0L);
			}
			var question = questions[questionId];
			var halfLimitTime = questionData.IntervalTime;
			var answerItemId = question.answer.answerItemId;

			if (CurrentCorrectAnswerItem != null)
			{
				CurrentCorrectAnswerItem.SetCorrect(false);
			}
			CurrentCorrectAnswerItem = answerItemControllers.ContainsKey(answerItemId) ? answerItemControllers[answerItemId] : null;

			var remainingTime = TimeSpan.FromSeconds(remainingSeconds);
			currentQuestion.Value = new QuestionProgress(question, totalCount, number, remainingTime);

			// Example with LimitTime 10 and IntervalTime 3: a question entered with 10 s left is
			// marked correct after 3 s, while one entered with 5 s left is marked immediately.
			if (remainingSeconds > (questionData.LimitTime - halfLimitTime))
			{
				Observable.Timer(TimeSpan.FromSeconds(halfLimitTime)).Subscribe(_ => { if (CurrentCorrectAnswerItem != null) CurrentCorrectAnswerItem.SetCorrect(true); }).AddTo(gameObject);
			}
			else if (CurrentCorrectAnswerItem != null)
			{
				CurrentCorrectAnswerItem.SetCorrect(true);
			}

			return Observable.Timer(remainingTime);
		}
		#endregion
		#endregion

		#region Member properties.
		public IReadOnlyReactiveProperty<QuestionProgress> CurrentQuestion => currentQuestion;
		public TaskAnswerItemController CurrentCorrectAnswerItem { get; private set; }
		public QuestionTaskData QuestionData => questionData;
		public IReadOnlyReactiveProperty<DateTime> NextDateTime => nextDateTime;
		#endregion

		#region Member variables(private).
		[SerializeField]
		private QuestionTaskData questionData;
		[SerializeField]
		private string correctPlayerAnimation;
		[SerializeField]
		private string wrongPlayerAnimation;

		/// <summary>
		/// Parallel arrays: entry i of each describes the same question, by id and by index into
		/// Placements.
		/// </summary>
		private int[] selectedQuestionIds;
		private int[] selectedPlacementIndexes;
		private TaskAnswerItemController selectedCorrectAnswerItem;

		private Subject<ActionPoint> onSelect = new Subject<ActionPoint>();

		/// <summary>
		/// Keyed by answer item id, so questions that share an answer item share one controller.
		/// </summary>
		private Dictionary<int, TaskAnswerItemController> answerItemControllers = new Dictionary<int, TaskAnswerItemController>();
		private ReactiveProperty<QuestionProgress> currentQuestion = new ReactiveProperty<QuestionProgress>();
		private ReactiveProperty<DateTime> nextDateTime = new ReactiveProperty<DateTime>();

		/// <summary>
		/// Tags that tell request and reply events apart on the same event channel.
		/// </summary>
		private readonly string RequestSelectIdsPass = "RequestIds";
		private readonly string ReturnSelectIdsPass = "ReturnIds";
		#endregion
	}
}
