namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// デバッグ設定の種類（名前から "Debug" + 名前 + "PrefExecutor" の実行クラスを引く）
	/// </summary>
	public enum DebugPrefExecutorType
	{
		/// <summary>
		/// Renaming a member changes its PlayerPrefs key, so values already stored stop being read.
		/// </summary>
		ManekinInitMode,
	}
}
