// Stand-in for the Unity engine (UnityEngine.Debug, ILogger, Logger, LogType): not the engine; prints each log with its
// level (Log to stdout, warnings and errors to stderr), raises Application.logMessageReceived, and is silenced by
// Debug.unityLogger.logEnabled = false, for the program's code.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);
        void LogException(Exception exception, Object context);
    }
    public interface ILogger : ILogHandler
    {
        ILogHandler logHandler { get; set; }
        bool logEnabled { get; set; }
        LogType filterLogType { get; set; }
        bool IsLogTypeAllowed(LogType logType);
        void Log(LogType logType, object message);
        void Log(LogType logType, object message, Object context);
        void Log(LogType logType, string tag, object message);
        void Log(object message);
        void Log(string tag, object message);
        void Log(string tag, object message, Object context);
        void LogWarning(string tag, object message);
        void LogWarning(string tag, object message, Object context);
        void LogError(string tag, object message);
        void LogError(string tag, object message, Object context);
        void LogException(Exception exception);
        void LogFormat(LogType logType, string format, params object[] args);
    }

    // Writes to the console.
    class ConsoleLogHandler : ILogHandler
    {
        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
            string msg = args == null || args.Length == 0 ? format : string.Format(format, args);
            Write(logType, msg, null);
        }
        public void LogException(Exception e, Object context) { Write(LogType.Exception, e.GetType().Name + ": " + e.Message, e.ToString()); }
        internal static void Write(LogType type, string msg, string stack)
        {
            string line = "[" + type + "] " + msg;
            if (type == LogType.Log) Console.Out.WriteLine(line);
            else Console.Error.WriteLine(type == LogType.Exception && stack != null ? "[Exception] " + stack : line);
            Application.RaiseLog(msg, stack ?? "", type);
        }
    }

    public class Logger : ILogger
    {
        public Logger(ILogHandler logHandler) { this.logHandler = logHandler; logEnabled = true; filterLogType = LogType.Log; }
        public ILogHandler logHandler { get; set; }
        public bool logEnabled { get; set; }
        public LogType filterLogType { get; set; }
        public bool IsLogTypeAllowed(LogType t)
        {
            if (!logEnabled) return false;
            // With filterLogType set to Exception every type passes here, whereas Unity's Logger
            // then lets only exceptions through and blocks errors, warnings and logs.
            if (t == LogType.Exception || filterLogType == LogType.Exception) return true;
            return t <= filterLogType;
        }
        /// <summary>
        /// Unity formats an IFormattable message with the invariant culture; plain ToString here
        /// follows the current culture, so a float such as 1.5 may print as 1,5.
        /// </summary>
        static string S(object o) { return o == null ? "Null" : o.ToString(); }
        public void Log(LogType t, object message) { if (IsLogTypeAllowed(t)) logHandler.LogFormat(t, null, "{0}", S(message)); }
        public void Log(LogType t, object message, Object context) { if (IsLogTypeAllowed(t)) logHandler.LogFormat(t, context, "{0}", S(message)); }
        public void Log(LogType t, string tag, object message) { if (IsLogTypeAllowed(t)) logHandler.LogFormat(t, null, "{0}: {1}", tag, S(message)); }
        public void Log(LogType t, string tag, object message, Object context) { if (IsLogTypeAllowed(t)) logHandler.LogFormat(t, context, "{0}: {1}", tag, S(message)); }
        public void Log(object message) { Log(LogType.Log, message); }
        public void Log(string tag, object message) { Log(LogType.Log, tag, message); }
        public void Log(string tag, object message, Object context) { Log(LogType.Log, tag, message, context); }
        public void LogWarning(string tag, object message) { Log(LogType.Warning, tag, message); }
        public void LogWarning(string tag, object message, Object context) { Log(LogType.Warning, tag, message, context); }
        public void LogError(string tag, object message) { Log(LogType.Error, tag, message); }
        public void LogError(string tag, object message, Object context) { Log(LogType.Error, tag, message, context); }
        public void LogException(Exception e) { LogException(e, null); }
        public void LogException(Exception e, Object context) { if (logEnabled) logHandler.LogException(e, context); }
        public void LogFormat(LogType t, string format, params object[] args) { if (IsLogTypeAllowed(t)) logHandler.LogFormat(t, null, format, args); }
        public void LogFormat(LogType t, Object context, string format, params object[] args) { if (IsLogTypeAllowed(t)) logHandler.LogFormat(t, context, format, args); }
    }

    public static class Debug
    {
        static readonly ILogger s_Logger = new Logger(new ConsoleLogHandler());
        public static ILogger logger { get { return s_Logger; } }
        /// <summary>
        /// Fixed at true here, while in Unity it is true only in the editor and in development
        /// builds.
        /// </summary>
        public static bool isDebugBuild { get { return true; } }

        public static void Log(object message) { s_Logger.Log(LogType.Log, message); }
        public static void LogWarning(object message) { s_Logger.Log(LogType.Warning, message); }
        public static void LogWarningFormat(string format, params object[] args) { s_Logger.LogFormat(LogType.Warning, format, args); }
        public static void LogError(object message) { s_Logger.Log(LogType.Error, message); }
        public static void LogException(Exception exception) { s_Logger.LogException(exception); }
        public static void LogAssertion(object message) { s_Logger.Log(LogType.Assert, message); }
        /// <summary>
        /// Both draw methods have empty bodies and draw nothing, unlike Unity, which shows the line
        /// or ray in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }
}
