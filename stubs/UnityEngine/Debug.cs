// Stand-in for UnityEngine.Debug (Unity engine): logs to the console and to Application.logMessageReceived.
using System;

namespace UnityEngine
{
    /// <summary>
    /// The context argument of Log, LogWarning and LogError is ignored here, while Unity uses it to
    /// tie the message to that object in the console.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message) { Write(message, LogType.Log); }
        public static void Log(object message, Object context) { Write(message, LogType.Log); }
        public static void LogFormat(string format, params object[] args) { Write(string.Format(format, args), LogType.Log); }
        public static void LogWarning(object message) { Write(message, LogType.Warning); }
        public static void LogWarning(object message, Object context) { Write(message, LogType.Warning); }
        public static void LogError(object message) { Write(message, LogType.Error); }
        public static void LogError(object message, Object context) { Write(message, LogType.Error); }

        public static void LogException(Exception exception)
        {
            StandIn.Engine.Exceptions.Add(exception);
            Application.Emit(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
        }

        static void Write(object message, LogType type)
        {
            string text = message == null ? "Null" : message is Object o && !o ? "null" : message.ToString();
            Application.Emit(text, type == LogType.Log ? "" : Environment.StackTrace, type);
        }
    }
}
