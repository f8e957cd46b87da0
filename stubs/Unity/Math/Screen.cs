// Stand-in for UnityEngine's Screen, Resolution, QualitySettings, Cursor and Gizmos (part of the Unity engine, which can't run here).
namespace UnityEngine
{
    /// <summary>A screen size.</summary>
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }

        public override string ToString() => $"{width} x {height}";
    }

    /// <summary>The (virtual) screen: 1920x1080 by default; SetResolution changes width and height.</summary>
    public static class Screen
    {
        private static readonly Resolution[] all =
        {
            new Resolution { width = 1280, height = 720 },
            new Resolution { width = 1600, height = 900 },
            new Resolution { width = 1920, height = 1080 },
        };

        /// <summary>Supported resolutions, smallest first (a copy).</summary>
        public static Resolution[] resolutions => (Resolution[])all.Clone();

        /// <summary>The display's resolution (1920x1080).</summary>
        public static Resolution currentResolution => all[2];

        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }

        /// <summary>Back to 1920x1080 fullscreen (EngineLoop.Reset).</summary>
        internal static void Reset() => SetResolution(1920, 1080, true);
    }

    /// <summary>Quality levels Low, Medium, High, Ultra (default High).</summary>
    public static class QualitySettings
    {
        private static int level = 2;

        public static string[] names => new[] { "Low", "Medium", "High", "Ultra" };

        public static int GetQualityLevel() => level;

        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
        {
            level = Mathf.Clamp(index, 0, 3);
        }

        internal static void Reset() => level = 2;
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined,
    }

    /// <summary>Mouse cursor state (recorded only).</summary>
    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    /// <summary>Editor gizmos: nothing is drawn.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawSphere(Vector3 center, float radius) { }
    }
}
