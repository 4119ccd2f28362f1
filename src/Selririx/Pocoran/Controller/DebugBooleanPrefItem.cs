/*
 * Debug preference row that binds a child Toggle to a bool executor. Initialize shows the stored
 * value on the toggle, then subscribes so every later change is passed to the executor's Execute.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
    /// <summary>
    /// トグルボタンによるfalse,true指定
    /// </summary>
    [Serializable]
	public class DebugBooleanPrefItem : DebugPrefItemWithExecutor<bool> 
	{
		Toggle toggle;		

		bool value;
		
		public override void Initialize ()
		{
			base.Initialize ();
			toggle = this.gameObject.GetComponentInChildren<Toggle>();
			
			var prefValue = this.Executor.GetPrefValue();
			value = prefValue;
			// isOn is assigned before the listener is added, so showing the stored value does not
			// trigger Execute.
			toggle.isOn = value;
			
			toggle.onValueChanged.AddListener(UpdateValue);
		}
		
		protected virtual void UpdateValue(bool newValue)
		{
			this.Executor.Execute(newValue);
		}
	}
}
