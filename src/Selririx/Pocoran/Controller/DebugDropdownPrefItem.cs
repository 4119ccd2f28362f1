/*
 * Debug preference row that binds a child Dropdown to an int executor. Initialize selects the
 * stored index, then each selection change passes the new index to Execute.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
    [Serializable]
	public class DebugDropdownPrefItem : DebugPrefItemWithExecutor<int> 
	{
		Dropdown dropdown;		
		
		public override void Initialize ()
		{
			base.Initialize();
			dropdown = this.gameObject.GetComponentInChildren<Dropdown>();
			var prefIndex = this.Executor.GetPrefValue();

			Debug.Log("dropdown = " + (dropdown != null));
			Debug.Log(" index = " + prefIndex);
			// The value is set before the listener is added, so restoring the stored index does
			// not call Execute.
			dropdown.value = prefIndex;
			dropdown.onValueChanged.AddListener(UpdateValue);
		}
		
		protected virtual void UpdateValue(int index)
		{
			Debug.Log("execute!!");
			this.Executor.Execute(index);
		}
	}
}
