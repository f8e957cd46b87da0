// Replacement for the maker's library type ZenleVia.Logging.DLogger, written from the callers in src/.
using UnityEngine;

namespace ZenleVia.Logging
{
    /// <summary>
    /// Category logger. Each call writes one line "[Category] message" through UnityEngine.Debug.
    /// The Dev variants print as well (this is a development build). The context is not printed.
    /// </summary>
    public static class DLogger
    {
        public static void Log(object message, UnityEngine.Object context = null, DLogCategory category = null) => Debug.Log(Format(message, category));
        public static void Log(object message, DLogCategory category) => Log(message, null, category);
        public static void LogWarning(object message, UnityEngine.Object context = null, DLogCategory category = null) => Debug.LogWarning(Format(message, category));
        public static void LogWarning(object message, DLogCategory category) => LogWarning(message, null, category);
        public static void LogError(object message, UnityEngine.Object context = null, DLogCategory category = null) => Debug.LogError(Format(message, category));
        public static void LogError(object message, DLogCategory category) => LogError(message, null, category);
        public static void LogDev(object message, UnityEngine.Object context = null, DLogCategory category = null) => Log(message, context, category);
        public static void LogDevWarning(object message, UnityEngine.Object context = null, DLogCategory category = null) => LogWarning(message, context, category);
        public static void LogDevError(object message, UnityEngine.Object context = null, DLogCategory category = null) => LogError(message, context, category);

        private static string Format(object message, DLogCategory category) => category == null ? $"{message}" : $"[{category.Name}] {message}";
    }
}
