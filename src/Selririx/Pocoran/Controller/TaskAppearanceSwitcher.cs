/*
 * Controls when a task object shows up and goes away. Appear places and enables it and may start a
 * timer that calls Disappear; Disappear stops taps and defers Disable until no task is in
 * progress; Disable clears isDuringAppearance and disables the object after disableWaitTime unless
 * it reappears first. Separately, the first participant joining outside an appearance makes the
 * object visible until participation drops while idle.
 */
using System;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using UniRx;
using UnityEngine;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Controllers;

namespace Selririx.Pocoran.Controller
{
	public class TaskAppearanceSwitcher : Framework.CustomMonoBehaviour, IAppearanceSwitchable, IAppearanceSwitchableWithChance
	{
		[SerializeField]
		protected TaskObjectBaseController taskObject;

		[SerializeField]
		protected float disableWaitTime;

		protected IObservable<ParticipationInfo> onDecreaseUntilDisappearance;

		protected IDisposable waitDisableDisposable;

		protected IDisposable disappearanceTimerDisposable;

		protected Vector3 appearanceDirection;

		protected ReactiveProperty<bool> isDuringAppearance = new ReactiveProperty<bool>();

		#region IAppearanceSwitchable properties

		public IReadOnlyReactiveProperty<bool> IsDuringAppearance { get { return isDuringAppearance; } }

		public bool CanAppear
		{
			get { return !taskObject.IsLock && !taskObject.IsProgress(); }
		}

		#endregion

		#region IAppearanceSwitchableWithChance properties implementation

		/// <summary>
		/// Both settings write through to taskObject.MappedInfo, so they are shared with anything
		/// else that reads that info.
		/// </summary>
		public double ChanceToAppear
		{
			get { return taskObject.MappedInfo.chanceToAppear; }
			set { taskObject.MappedInfo.chanceToAppear = value; }
		}

		public float AppearingDuration
		{
			get { return taskObject.MappedInfo.appearingDuration; }

			set { taskObject.MappedInfo.appearingDuration = value; }
		}

		public Vector3 AppearanceDirection { get { return appearanceDirection; } }
		public bool IsFinishTaskDuringCurrentAppearance { get; protected set; }
		#endregion

		protected virtual void Start()
		{
			taskObject.OnFinishTaskAsObservable.Where(_ => taskObject.IsParticipating).Do(_ => IsFinishTaskDuringCurrentAppearance = true).Subscribe(OnFinishTask);

			// Switch keeps only the hide timer from the latest qualifying join; TakeUntil with
			// Skip(1) ignores the value the property replays on subscribe and ends on the next
			// appearance change.
			taskObject.OnIncreaseParticipationAsObservable().Where(_ => !IsDuringAppearance.Value && taskObject.ParticipationInfoList.Count == 1).Do(_ => taskObject.Visible = true).Select(_ => taskObject.OnDecreaseParticipationAsObservable().Where(__ => !taskObject.IsProgress()).SelectMany(__ => Observable.Timer(TimeSpan.FromSeconds(disableWaitTime))).TakeUntil(IsDuringAppearance.Skip(1))).Switch().Subscribe(_ => taskObject.Visible = false);
		}

		protected virtual void OnFinishTask(FinishTaskStatus finishStatus)
		{
			Disappear();
		}

		public virtual void Appear()
		{
			Vector3 position = transform.position;

			int rotation = (int)transform.localRotation.eulerAngles.y;

			IAppearancePositionCorrectSelectable correctSelectableObject = GetComponent<IAppearancePositionCorrectSelectable>();

			if (correctSelectableObject != null)
			{
				correctSelectableObject.CorrectSelect(ref position, ref rotation, ref appearanceDirection);
			}

			Appear(position, rotation, AppearingDuration);
		}

		protected virtual void Appear(Vector3 position, int rotation, float appearingDuration)
		{
			transform.position = position;

			transform.localRotation = Quaternion.Euler(0, rotation, 0);

			// Objects lower in y and further along z get a higher order: y 1.5 and z 0.2 give -150
			// + 20 = -130.
			taskObject.SetSortingOrder((int)(-position.y * 100) + (int)(position.z * 100), 0);

			// Cancels a pending wait from an earlier Disappear so it cannot disable the object
			// after it reappears.
			if (waitDisableDisposable != null)
			{
				waitDisableDisposable.Dispose();
			}

			Observable.TimerFrame(0, 2).Subscribe
			(
				_ =>
				{
					// The deferred step rechecks taskObject because the object may be gone by the
					// time the timer fires.
					if (taskObject != null)
					{
						taskObject.Enable();
						isDuringAppearance.Value = true;
						IsFinishTaskDuringCurrentAppearance = false;
					}
				});

			if (disappearanceTimerDisposable != null) { disappearanceTimerDisposable.Dispose(); }

			// A duration of zero or less leaves the object up until the task finishes or Disappear
			// is called.
			if (appearingDuration > 0) { disappearanceTimerDisposable = Observable.Timer(TimeSpan.FromSeconds(appearingDuration)).Subscribe(_ => Disappear()).AddTo(gameObject); }
		}

		public virtual void Disappear()
		{
			// Taps are cut off at once, even when disabling has to wait for a running task.
			taskObject.TapEnable = false;

			if (!taskObject.IsProgress())
			{
				Disable();
			}
			else
			{
				waitDisableDisposable = taskObject.OnDecreaseParticipationAsObservable()
					.Where(_ => !taskObject.IsProgress())
					.Take(1)
					.Subscribe(_ => Disable());
			}
		}

		protected virtual void Disable()
		{
			isDuringAppearance.Value = false;

			Observable.Timer(TimeSpan.FromSeconds(disableWaitTime)).TakeUntil(isDuringAppearance.Skip(1)).Subscribe(_ => taskObject.Disable()).AddTo(gameObject); // 出現中なら無効化しない
		}
	}
}
