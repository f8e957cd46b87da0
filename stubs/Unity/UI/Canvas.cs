// Stand-in for UnityEngine's Canvas, RenderMode, RectTransformUtility and uGUI's LayoutRebuilder (part of the Unity engine, which can't run here).
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    /// <summary>Root of a UI tree; a root canvas covers the screen (see UI.UILayout).</summary>
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        /// <summary>Root canvases with a higher order are on top.</summary>
        public int sortingOrder { get; set; }

        /// <summary>Nothing to do: layout is computed when asked for.</summary>
        public static void ForceUpdateCanvases()
        {
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>Screen-space overlay math: the screen point relative to the rectangle's pivot (camera ignored).</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Rect r = UI.UILayout.GetScreenRect(rect);
            localPoint = screenPoint - new Vector2(r.x + r.width * rect.pivot.x, r.y + r.height * rect.pivot.y);
            return true;
        }
    }
}

namespace UnityEngine.UI
{
    public static class LayoutRebuilder
    {
        /// <summary>Nothing to do: layout groups place their children when a rectangle is asked for.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }
}
