namespace Selririx.Pocoran.Utils
{
	/// <summary>
	/// 進捗を見ながら待つコルーチンで返す値
	/// </summary>
	public static class ProgressFrame
	{
		/// <summary>
		/// 次のフレームまで待つ(yield return null と同じ)
		/// </summary>
		public static readonly object Zero = null;
	}
}
