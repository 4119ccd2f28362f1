/*
 * Connects a non-task field object to an array of per-action-point components and republishes
 * their lifecycle as observables. Initialize hands this controller to each non-null component
 * before the base initialization runs. When a player enters, PlayAnimation picks the component by
 * the participation's action point index, lets it react, and then raises the enter event.
 * OnDecrease raises the leave event first and then lets the same component react. Finish pushes
 * this controller onto the finish stream.
 */
using System;
using UnityEngine;
using UniRx;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Controllers.Outing;

namespace Selririx.Pocoran.Controller
{
	public class NonTaskActionController : NonTaskObjectBaseController
	{
		public bool IsCancellation = true;
		/// <summary>
		/// Exposes the inspector-editable IsCancellation flag through the base class's Cancellation
		/// property.
		/// </summary>
		public override bool Cancellation { get { return IsCancellation; } }

		[SerializeField] private OutingActionComponent[] onPlayingAction;

		private Subject<NonTaskObjectBaseController> onFinish = new Subject<NonTaskObjectBaseController> ();
		private Subject<EventData> onActionEnterEvent = new Subject<EventData> ();
		private Subject<EventData> onActionLeaveEvent = new Subject<EventData> ();

		public override System.IObservable<NonTaskObjectBaseController> OnFinishAsObservable
		{
			get { return onFinish; }
		}

		public System.IObservable<EventData> OnActionEnterAsObservable
		{
			get { return onActionEnterEvent; }
		}

		public System.IObservable<EventData> OnActionLeaveAsObservable
		{
			get { return onActionLeaveEvent; }
		}

		public override void Initialize ()
		{
			for (int i = 0; i < onPlayingAction.Length; i++)
			{
				if (onPlayingAction[i] != null)
				{
					onPlayingAction[i].Initialize (this);
				}
			}

			base.Initialize ();
		}

		protected override void PlayAnimation (OutingPlayerController player, ParticipationInfo participationInfo, bool inplay)
		{
			var actionIndex = participationInfo.actionPoint.index;

			// Indexes past the array end are ignored: with three components, index 3 or more
			// raises no event and calls no component.
			if (onPlayingAction.Length <= actionIndex)
			{
				return;
			}
				
			onPlayingAction [actionIndex].OnActionEnter (player, participationInfo, inplay);
			onActionEnterEvent.OnNext (new EventData (this, player, participationInfo, inplay));
		}

		protected override void OnDecrease (OutingPlayerController player, ParticipationInfo participationInfo)
		{
			var actionIndex = participationInfo.actionPoint.index;

			if (onPlayingAction.Length <= actionIndex)
			{
				return;
			}

			// Leave subscribers are notified before the component's OnActionLeave runs, which is
			// the reverse of the enter order.
			onActionLeaveEvent.OnNext (new EventData (this, player, participationInfo, false));
			onPlayingAction [actionIndex].OnActionLeave (player, participationInfo);
		}

		public virtual void Finish (OutingActionComponent sender)
		{
			// The cast holds because OnFinishAsObservable returns the onFinish subject; an
			// override returning another observable type would make this cast throw.
			var onFinish = (Subject<NonTaskObjectBaseController>)OnFinishAsObservable;
			onFinish.OnNext (this);
		}

		public class EventData
		{
			public readonly NonTaskActionController sender;
			public readonly OutingPlayerController player;
			public readonly ParticipationInfo participationInfo;
			public readonly bool inPlay;

			public EventData (NonTaskActionController sender, OutingPlayerController player, ParticipationInfo participationInfo, bool inPlay)
			{
				this.sender = sender;
				this.player = player;
				this.participationInfo = participationInfo;
				this.inPlay = inPlay;
			}
		}
	}
}
