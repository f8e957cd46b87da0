// Stand-in helper for uGUI's rectangle layout and graphic raycasting (part of the Unity engine, which can't run here).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Screen rectangles of UI objects and the pointer raycast. A root RectTransform (no RectTransform parent) covers
    /// the screen at its current resolution; a child sits in its parent's rectangle by anchors, sizeDelta, pivot and anchoredPosition,
    /// plus localPosition x/y (the stand-in keeps the two apart), or where its parent's layout group puts it.
    /// Rotation and scale are ignored. Screen origin is bottom left.
    /// </summary>
    public static class UILayout
    {
        public static Rect GetScreenRect(RectTransform rt)
        {
            if (!(rt.parent is RectTransform parent))
            {
                return new Rect(0f, 0f, Screen.width, Screen.height);
            }
            Rect p = GetScreenRect(parent);
            var group = parent.GetComponent<LayoutGroup>();
            if (group != null && group.enabled && rt.gameObject.activeSelf)
            {
                return group.GetChildRect(p, rt);
            }
            Vector2 min = new Vector2(p.x + p.width * rt.anchorMin.x, p.y + p.height * rt.anchorMin.y);
            Vector2 max = new Vector2(p.x + p.width * rt.anchorMax.x, p.y + p.height * rt.anchorMax.y);
            Vector2 size = max - min + rt.sizeDelta;
            Vector3 local = rt.localPosition;
            Vector2 pivot = new Vector2(min.x + (max.x - min.x) * rt.pivot.x + local.x, min.y + (max.y - min.y) * rt.pivot.y + local.y) + rt.anchoredPosition;
            return new Rect(pivot.x - size.x * rt.pivot.x, pivot.y - size.y * rt.pivot.y, size.x, size.y);
        }

        /// <summary>
        /// The active GameObjects under canvases that hold an enabled raycast-target Graphic or a Selectable whose
        /// screen rectangle contains the point, topmost (drawn last: later sibling, deeper child, higher canvas order) first.
        /// </summary>
        public static List<GameObject> Raycast(Vector2 screenPoint)
        {
            var hits = new List<GameObject>();
            var roots = new List<Canvas>();
            foreach (Canvas c in Object.FindObjectsByType<Canvas>(FindObjectsSortMode.InstanceID))
            {
                if (c.isActiveAndEnabled && (c.transform.parent == null || c.transform.parent.GetComponentInParent<Canvas>() == null))
                {
                    roots.Add(c);
                }
            }
            roots.Sort((a, b) => a.sortingOrder.CompareTo(b.sortingOrder));
            foreach (Canvas c in roots)
            {
                Collect(c.transform, screenPoint, hits);
            }
            hits.Reverse();
            return hits;
        }

        private static void Collect(Transform t, Vector2 point, List<GameObject> hits)
        {
            if (!t.gameObject.activeInHierarchy)
            {
                return;
            }
            bool target = t.GetComponent<Selectable>() != null;
            foreach (Graphic g in t.GetComponents<Graphic>())
            {
                target |= g.enabled && g.raycastTarget;
            }
            if (target && t is RectTransform rt && GetScreenRect(rt).Contains(point))
            {
                hits.Add(t.gameObject);
            }
            for (int i = 0; i < t.childCount; i++)
            {
                Collect(t.GetChild(i), point, hits);
            }
        }
    }
}
