/*
 * Supplies the trigger stream for a system effect from a task object: successful finishes while
 * participating when inFinish is set, otherwise participation increases whose IsMine is true.
 */
using System;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Trigger
{
	public class TaskSystemEffectActivatorInput : Framework.CustomMonoBehaviour, ISystemEffectActivatorInput
	{
		[SerializeField]
		private TaskObjectBaseController target;

		[SerializeField]
		private bool inFinish;

		public IObservable<Unit> OnRequestTriggerAsObservable
		{
			get
			{
				// With no target assigned, one on the same GameObject is looked up and kept; if
				// none exists the stream is empty.
				if (target == null)
				{
					target = GetComponent<TaskObjectBaseController>();
					if (target == null)
					{
						return Observable.Empty<Unit>();
					}
				}

				if (InFinish)
				{
					return target.OnFinishTaskAsObservable.Where(x => x.IsSuccess && target.IsParticipating).AsUnitObservable();
				}
				else
				{
					return target.OnIncreaseParticipationAsObservable().Where(x => x.IsMine).AsUnitObservable();
				}
			}
		}

		public bool InFinish { get { return inFinish; } }
	}
}
