/*
 * Static log facade that forwards each call to UnityEngine.Debug at plain, warning or error level.
 */
namespace Selririx.Framework.Logger
{
	/// <summary>
	/// ログ出力. UnityEngine.Debug へ渡す
	/// </summary>
	public static class Debug
	{
		public static void Log(object message)
		{
			UnityEngine.Debug.Log(message);
		}

		public static void LogFormat(string format, params object[] args)
		{
			// The Format variants build the message with string.Format first, so a placeholder
			// with no matching argument throws FormatException before anything is logged.
			UnityEngine.Debug.Log(string.Format(format, args));
		}

		public static void LogWarning(object message)
		{
			UnityEngine.Debug.LogWarning(message);
		}

		public static void LogError(object message)
		{
			UnityEngine.Debug.LogError(message);
		}

		public static void LogErrorFormat(string format, params object[] args)
		{
			UnityEngine.Debug.LogError(string.Format(format, args));
		}
	}
}
