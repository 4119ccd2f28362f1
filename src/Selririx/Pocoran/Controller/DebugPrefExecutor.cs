/*
 * Base for debug settings saved in PlayerPrefs under a key built from the enum member. Subclasses
 * define how the value is read and executed. Checking for a saved value and clearing it both act
 * on that key.
 */
using UnityEngine;

namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// デバッグ設定の値を保存し、実行するもの
	/// </summary>
	public abstract class DebugPrefExecutor<ValueT>
	{
		protected readonly DebugPrefExecutorType type;

		/// <summary>
		/// Example: ManekinInitMode gives the key "DebugPref_ManekinInitMode".
		/// </summary>
		protected string PrefKey { get { return "DebugPref_" + type; } }

		protected DebugPrefExecutor(DebugPrefExecutorType type)
		{
			this.type = type;
		}

		/// <summary>
		/// 保存された値を使うか
		/// </summary>
		public virtual bool HasPrefValue()
		{
			return PlayerPrefs.HasKey(PrefKey);
		}

		public abstract ValueT GetPrefValue();

		public abstract void Execute(ValueT value);

		public virtual void ClearPref()
		{
			PlayerPrefs.DeleteKey(PrefKey);
		}
	}
}
