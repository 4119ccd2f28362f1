/*
 * Holds two log-line prefix constants, each a bracketed tag followed by a space.
 */
namespace Selririx.Framework
{
	/// <summary>
	/// ログの色分け用の接頭辞
	/// </summary>
	public static class ColorLog
	{
		public const string RED = "[RED] ";
		public const string CRAY = "[CYAN] ";
	}
}
