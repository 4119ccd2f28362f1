namespace Selririx.Pocoran.Manager
{
	/// <summary>
	/// ログ出力の切り替え. Selector で Flush(出力する) か CommentOut(出力しない) を選ぶ
	/// </summary>
	public static class LogManager
	{
		/// <summary>ログを出力する</summary>
		public sealed class Flush
		{
			/// <summary>
			/// Writes through UnityEngine.Debug.Log. CommentOut has no members and only marks the
			/// choice.
			/// </summary>
			public static void Log(object message)
			{
				UnityEngine.Debug.Log(message);
			}
		}

		/// <summary>ログを出力しない(型で選ぶための印)</summary>
		public sealed class CommentOut
		{
		}
	}
}
