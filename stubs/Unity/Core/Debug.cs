// Stand-in for UnityEngine.Debug (part of the Unity engine, which can't run here).
using System;

namespace UnityEngine
{
    /// <summary>Logging to standard output, one line per message; warnings start "[Warning] ", errors "[Error] ".</summary>
    public static class Debug
    {
        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("[Warning] ", message);
        public static void LogError(object message) => Write("[Error] ", message);

        /// <summary>Prints the exception (type, message and stack) on one "[Error] " line.</summary>
        public static void LogException(Exception exception) => Write("[Error] ", exception);

        /// <summary>Nothing is drawn.</summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }

        private static void Write(string prefix, object message)
        {
            string text = message?.ToString() ?? "Null";
            Console.WriteLine(prefix + text.Replace("\r", "").Replace('\n', ' '));
        }
    }
}
