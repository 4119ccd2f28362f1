/*
 * Base serializable debug preference entry holding an Inspector-assigned panel and executor type.
 * Initialize turns the enum value into its name, which subclasses use to locate their executor.
 * ClearPref does nothing at this level.
 */
using System;
using UnityEngine;

namespace Selririx.Pocoran.Controller
{
    [Serializable]
	public class DebugPrefItem
	{
		[SerializeField]
		GameObject panel;
		
		[SerializeField]
		DebugPrefExecutorType type;
		
		string typename;
		public string TypeName {get {return typename;}}
		/// <summary>
		/// Exposes the panel under a lowercase name so subclasses search their controls inside it
		/// with GetComponentInChildren.
		/// </summary>
		public GameObject gameObject {get {return panel;}}
		
		/// <summary>
		/// 起動時に初期化する
		/// </summary>
		public virtual void Initialize()
		{
			// Enum.GetName returns null for a value not defined in the enum, which leaves TypeName
			// null.
			typename =  System.Enum.GetName(typeof(DebugPrefExecutorType), type);
			Debug.Log("typename = " + typename);
			
			return;
		}
		
		/// <summary>
		/// 保存情報を消す
		/// </summary>
		public virtual void ClearPref()
		{}
	}
}
