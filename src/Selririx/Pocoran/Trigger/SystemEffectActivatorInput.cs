/*
 * Supplies activation requests as pointer-down events on this object. Each read of the property
 * gets or adds an ObservablePointerDownTrigger and maps every event to Unit.
 */
using System;
using UnityEngine;
using UniRx;
using UniRx.Triggers;
using Selririx.Framework;

namespace Selririx.Pocoran.Trigger
{
		public class SystemEffectActivatorInput : Selririx.Framework.CustomMonoBehaviour, ISystemEffectActivatorInput
		{

				#region ISystemEffectActivatorInput implementation

				public System.IObservable<Unit> OnRequestTriggerAsObservable {
						get {
								return GetOrAddComponent<ObservablePointerDownTrigger> (this.gameObject).OnPointerDownAsObservable ().AsUnitObservable ();
						}
				}

				#endregion
		}

}
