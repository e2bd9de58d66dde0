// Stand-in for UnityEngine.Debug and LogType (UnityEngine.CoreModule): console output plus Application.logMessageReceived(Threaded).
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        static readonly object s_lock = new object();
        /// <summary>
        /// Always true in this stub; Unity gives false in a player that is not a development build.
        /// </summary>
        public static bool isDebugBuild => true;

        public static void Log(object message) { Write(LogType.Log, message); }
        public static void Log(object message, Object context) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception); }
        public static void LogException(Exception exception, Object context) { Write(LogType.Exception, exception); }
        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, Format(format, args)); }
        public static void LogFormat(Object context, string format, params object[] args) { Write(LogType.Log, Format(format, args)); }
        public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, Format(format, args)); }
        public static void LogWarningFormat(Object context, string format, params object[] args) { Write(LogType.Warning, Format(format, args)); }
        public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, Format(format, args)); }
        public static void LogErrorFormat(Object context, string format, params object[] args) { Write(LogType.Error, Format(format, args)); }
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }

        static string Format(string format, object[] args)
        {
            // A malformed format string is logged as given, where Unity's formatting call would
            // throw.
            try { return string.Format(format, args); } catch (FormatException) { return format; }
        }

        static void Write(LogType type, object message)
        {
            var ex = message as Exception;
            string text = ex != null ? ex.GetType().Name + ": " + ex.Message : message == null ? "Null" : message.ToString();
            // Log and Warning messages reach listeners with an empty stack trace here; Unity
            // includes one by default.
            string trace = ex != null ? ex.StackTrace ?? "" : type == LogType.Log || type == LogType.Warning ? "" : Environment.StackTrace;
            lock (s_lock) Console.WriteLine(type == LogType.Log ? text : "[" + type + "] " + text);
            Application.RaiseLog(text, trace, type);
        }
    }
}
