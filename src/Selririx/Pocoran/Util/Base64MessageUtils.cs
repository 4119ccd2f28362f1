/*
 * Decodes a Base64 UTF-8 header message, returning the input unchanged when it is not valid
 * Base64.
 */
using System;
using System.Text;

namespace Selririx.Pocoran.Util
{
	/// <summary>
	/// サーバーがヘッダで送るメッセージ(Base64のUTF-8)を読む
	/// </summary>
	public static class Base64MessageUtils
	{
		public static string Decode(string message)
		{
			try
			{
				return Encoding.UTF8.GetString(Convert.FromBase64String(message));
			}
			catch (FormatException)
			{
				return message;
			}
		}
	}
}
