/*
 * Executor for the ManekinInitMode debug entry. DebugPrefItemWithExecutor finds it by reflection,
 * building its class name from that enum name. It reports no stored value, and Execute only logs
 * the chosen bool.
 */
using UnityEngine;
	
namespace Selririx.Pocoran.Controller
{
	public class DebugManekinInitModePrefExecutor : DebugBooleanPrefExecutor 
	{
		public DebugManekinInitModePrefExecutor() : base(DebugPrefExecutorType.ManekinInitMode)
		{}
		
		public override bool HasPrefValue()
		{
			return false;
		}
		
		public override void Execute(bool value)
		{
			Debug.Log("DebugManekinInitModePrefExecutor マネキンの初期化モードで新しい方法を適用するか？" + value);
		}
	}
}
