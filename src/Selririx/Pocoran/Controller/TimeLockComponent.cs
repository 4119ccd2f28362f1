/*
 * Locks or unlocks an ILockable on the same object according to whether the current time of day
 * falls in lockTime, then flips it at each boundary.
 */
using System;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Model;
using UniRx;
using UnityEngine;

namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// ILockable型のInterfaceに指定した時間でのLockインタフェースON,OFFを管理するComponent
	/// </summary>
	public class TimeLockComponent : Framework.CustomMonoBehaviour
	{
		[SerializeField]
		SerializableDateTimeSpan lockTime;

		void Start()
		{
			var lockTarget = GetComponent(typeof(ILockable)) as ILockable;
			if (lockTarget == null){return;}

			var now = DateTimeManager.Instance.GetManagedTime().TimeOfDay;
			
			lockTarget.IsLock = lockTime.IsWhile(now);
			SetTimer(lockTarget).Subscribe().AddTo(gameObject);
		}
		IObservable<ILockable> SetTimer(ILockable target)
		{
			var now = DateTimeManager.Instance.GetManagedTime().TimeOfDay;
			var wait = !target.IsLock ? lockTime.GetLeftByStartTime(now) : lockTime.GetLeftByEndTime(now);
			
			// After each flip SetTimer recurses and recomputes the wait from the new state:
			// unlocked waits for the start, locked waits for the end.
			return Observable.Timer(wait).Select(_ => target).Do(x => x.IsLock = !x.IsLock).SelectMany(x => SetTimer(x));
		}
	}
}
