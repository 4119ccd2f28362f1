/*
 * A field task that ignores taps and is resolved only through Consume. Consume reports the task to
 * the FieldTaskManager as accomplished, then applies the field object instance returned in the
 * response.
 */
using Selririx.Framework;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Pocoran.Models;
using System;
using UniRx;
using UnityEngine;
public class ConsumeOnlyTaskController : TaskObjectBaseController
{
	/// <summary>
	/// Taps never yield an action point because this stream completes at once without values.
	/// </summary>
	public override IObservable<ActionPoint> OnTapAsObservalbe
	{
		get
		{
			return Observable.Empty<ActionPoint>();
		}
	}
	public void Consume()
	{
		// Nothing is sent when there is no FieldObject.
		if (this.FieldObject != null)
		{
			SingletonMonoBehaviour<FieldTaskManager>.Instance.Resolve(base.MappedInfo.fieldObjectInstanceId, "accomplished", false).Subscribe(delegate(FieldTaskResolveResponse x)
			{
				// The cached result for this instance is cleared before the new instance is
				// applied.
				SingletonMonoBehaviour<FieldTaskManager>.Instance.RemoveResultCache(base.MappedInfo.fieldObjectInstanceId);
				base.SetInstance(x.body.fieldObjectInstance);
			});
		}
	}
}
