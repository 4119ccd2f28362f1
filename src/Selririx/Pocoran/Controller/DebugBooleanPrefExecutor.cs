/*
 * Stores a flag in PlayerPrefs as 1 or 0 under the type's key. Reading gives false when nothing is
 * saved, and otherwise true when the stored int is not zero.
 */
using UnityEngine;

namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// true/false のデバッグ設定
	/// </summary>
	public abstract class DebugBooleanPrefExecutor : DebugPrefExecutor<bool>
	{
		protected DebugBooleanPrefExecutor(DebugPrefExecutorType type) : base(type)
		{}

		public override bool GetPrefValue()
		{
			return HasPrefValue() && PlayerPrefs.GetInt(PrefKey, 0) != 0;
		}

		public override void Execute(bool value)
		{
			PlayerPrefs.SetInt(PrefKey, value ? 1 : 0);
		}
	}
}
