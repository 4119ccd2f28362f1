/*
 * Generic link between a debug row and its executor. The executor class is found by reflection
 * from TypeName, instantiated on first access and cached, so later calls share its state.
 */
using System;
using UnityEngine;

namespace Selririx.Pocoran.Controller
{
    /// <summary>
    /// Execorを実行できるもの
    /// </summary>
    [Serializable]
	public class DebugPrefItemWithExecutor<ValueT> : DebugPrefItem
	{
		private DebugPrefExecutor<ValueT> executor;
		public DebugPrefExecutor<ValueT> Executor { get { return GetExecutor(); } }

		public override void ClearPref ()
		{
			Executor.ClearPref();
		}
		
		protected virtual DebugPrefExecutor<ValueT> GetExecutor()
		{
			// For example, TypeName "ManekinInitMode" gives
			// Selririx.Pocoran.Controller.DebugManekinInitModePrefExecutor. Initialize must
			// already have set TypeName, and the class must sit in this namespace.
			string typeFullName = "Selririx.Pocoran.Controller." +  "Debug" + TypeName + "PrefExecutor";
			
			System.Type type = System.Type.GetType(typeFullName);
			if (type == null)
			{
				Debug.LogError("executor is null:" + typeFullName);
			}
			
			// Only the first call creates an instance; every later call returns the same cached
			// executor.
			if (executor == null) 
				executor = (DebugPrefExecutor<ValueT>)System.Activator.CreateInstance(type);
	
			
			return executor;
		}
	}

	
	
}
