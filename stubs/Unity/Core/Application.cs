// Stand-in for UnityEngine.Application (part of the Unity engine, which can't run here).
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>Application state: always playing; Quit saves PlayerPrefs and raises a flag that EngineLoop.Run honours.</summary>
    public static class Application
    {
        public static bool isPlaying => true;

        /// <summary>Set by Quit(); EngineLoop.Run stops when it is true.</summary>
        public static bool IsQuitRequested { get; set; }

        public static event Action quitting;

        /// <summary>Env PLANETFACTORY_DATA, else ~/.planetfactory.</summary>
        public static string persistentDataPath
            => Environment.GetEnvironmentVariable("PLANETFACTORY_DATA") is string dir && dir.Length > 0
                ? dir
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".planetfactory");

        public static void Quit()
        {
            IsQuitRequested = true;
            PlayerPrefs.Save();
            quitting?.Invoke();
        }
    }
}
