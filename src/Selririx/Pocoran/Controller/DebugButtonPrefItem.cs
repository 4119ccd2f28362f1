/*
 * Debug preference row for one-shot actions: Initialize finds the child Button, and each click
 * calls the executor's Execute with true. No stored value is read.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
    [Serializable]
    public class DebugButtonPrefItem : DebugPrefItemWithExecutor<bool> 
	{
		Button button;		
		
		public override void Initialize ()
		{
			base.Initialize();

			Debug.Log("AddListener!!");
			button = this.gameObject.GetComponentInChildren<Button>();

			Debug.Log("button = " + (button != null));
			// Initialize must run only once, since each call adds another listener and a click
			// would then execute several times.
			button.onClick.AddListener(UpdateValue);
		}
		
		protected virtual void UpdateValue()
		{
			Debug.Log("execute!!");
			this.Executor.Execute(true);
		}
	}
}
