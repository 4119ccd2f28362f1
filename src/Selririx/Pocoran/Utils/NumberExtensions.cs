/*
 * Formats numbers with the N0 format: digit groups, no decimals, separators taken from the current
 * culture.
 */
namespace Selririx.Pocoran.Utils
{
	/// <summary>
	/// 数値の表示用の拡張
	/// </summary>
	public static class NumberExtensions
	{
		/// <summary>3桁ごとにカンマを入れた文字列</summary>
		public static string ToCommaString(this long value)
		{
			return value.ToString("N0");
		}

		public static string ToCommaString(this int value)
		{
			return value.ToString("N0");
		}
	}
}
