/*
 * Extension that lazily yields a string's Unicode code points.
 */
using System.Collections.Generic;

namespace Selririx.Pocoran
{
	/// <summary>
	/// 文字列の拡張
	/// </summary>
	public static class StringExtensions
	{
		/// <summary>
		/// 文字をUnicodeのコードポイントで列挙する (サロゲートペアは1つにまとめる)
		/// </summary>
		public static IEnumerable<int> GetUnicodeCodePoints(this string text)
		{
			for (int i = 0; i < text.Length; i++)
			{
				// A valid high-low pair yields one code point and i++ skips its low half. An
				// unpaired surrogate is yielded as its own char value.
				if (char.IsHighSurrogate(text[i]) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
				{
					yield return char.ConvertToUtf32(text[i], text[i + 1]);
					i++;
				}
				else
				{
					yield return text[i];
				}
			}
		}
	}
}
