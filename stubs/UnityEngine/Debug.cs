// Stands in for UnityEngine.Debug and LogType: messages go to the console and to Application.logMessageReceived, from any thread.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        static readonly object consoleLock = new object();
        [ThreadStatic] static bool raising;

        public static void Log(object message) => Write(message, LogType.Log, null);
        public static void LogWarning(object message) => Write(message, LogType.Warning, null);
        public static void LogError(object message) => Write(message, LogType.Error, null);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogException(Exception exception) =>
            Write(exception.GetType().FullName + ": " + exception.Message, LogType.Exception, exception.StackTrace ?? "");

        static void Write(object message, LogType type, string stackTrace)
        {
            string text = message?.ToString() ?? "Null";
            lock (consoleLock)
            {
                // Logs and warnings go to standard output and all other types to standard error,
                // with the type prefixed except on plain logs; Unity writes to its own console and
                // log file instead.
                var console = type == LogType.Log || type == LogType.Warning ? Console.Out : Console.Error;
                console.WriteLine(type == LogType.Log ? text : type + ": " + text);
                if (type == LogType.Exception) console.WriteLine(stackTrace);
            }
            if (raising) return;
            raising = true;
            try { Application.RaiseLog(text, () => stackTrace ?? new StackTrace(3, true).ToString(), type); }
            finally { raising = false; }
        }
    }
}
